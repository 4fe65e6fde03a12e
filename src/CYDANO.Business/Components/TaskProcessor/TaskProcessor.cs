/*
 * Runs a batch of media tasks. Each task either converts an existing local file, or downloads from
 * a web URL, checks the file and then converts it into its projections. The constructor numbers
 * the tasks from 1 and groups them by GUI task id. RunAsync checks each task and starts it.
 * Downloads start at once, so several may run together. Conversions go through a FIFO queue, so
 * one converter runs at a time, one projection after another. Every component callback takes one
 * shared lock, updates the task percentages and raises progress and completion events.
 * WorkCompleated fires when the list of running components becomes empty. CancelAsync clears the
 * queue and cancels the running components. Errors go to TaskProcerssorErrorOccurred, or are
 * thrown when nobody subscribes.
 */
using System;
using System.Collections.Generic;
using CYDANO.Business.Components.Converter;
using CYDANO.Business.Components.Downloader;
using CYDANO.Business.Helpers;
using CYDANO.Shared.Data;
using CYDANO.Shared.Data.Async;
using CYDANO.Shared.Delegates.Callbacks;
using CYDANO.Shared.Data.Converter;
using CYDANO.Shared.Data.Downloader;
using CYDANO.Shared.Interfaces;
using CYDANO.Business.Components.MovieFinder;
using CYDANO.Shared.Data.MovieFinder;
using CYDANO.Shared.Data.MovieFinder.Enums;
using Task = CYDANO.Shared.Data.Task;
using CYDANO.Business.Components.TaskProcessor;
using CYDANO.Shared.Delegates.EventHandlers;
using MovieFinderException = CYDANO.Business.Components.Downloader.Exceptions.MovieFinderException;
using CYDANO.Business.Components.TaskProcessor.Exceptions;
using CYDANO.Business.Components.TaskProcessor.Helpers;

namespace CYDANO.Business.Components.TaskProcessor
{
    /// <summary>
    /// Implements IAsync, so callers drive the whole batch with RunAsync, CancelAsync and one
    /// WorkCompleated event, as they would a single component.
    /// </summary>
    public class TaskProcessor : IAsync
    {
        #region Vars

        /// <summary>
        /// Every task, keyed by the id the constructor assigns. The callbacks find tasks here by
        /// the TaskId carried in their progress and result objects.
        /// </summary>
        private readonly Dictionary<int, Task> tasksDictionary;
        /// <summary>
        /// Maps a GUI task id to the ids of all tasks that share it. Progress is added up per GUI
        /// task from this map.
        /// </summary>
        private readonly Dictionary<int, List<int>> guiTaskToTasksDictionary; 
        /// <summary>
        /// Downloaders and converters that have started but have not yet reported completion. When
        /// this list drops to zero in a completion handler, the batch is finished.
        /// </summary>
        private readonly List<IAsync> runningComponents;
        /// <summary>
        /// Guards task state, the running list and the conversion queue. Monitor locks are
        /// reentrant, so handlers that call RunConverting while holding it do not block themselves.
        /// </summary>
        private readonly object taskProcessorLock = new object();
        /// <summary>
        /// Local-source tasks waiting for conversion, taken from the front one at a time.
        /// </summary>
        private List<Task> queuedTasks = new List<Task>();
        /// <summary>
        /// Incremented before each use, so ids start at 1, which RunTask requires.
        /// </summary>
        private int lastTaskId;
        private Exception exception;
        /// <summary>
        /// Set by CancelAsync until DoWorkCompleated turns it into cancelled. While either flag is
        /// set, progress reports are suppressed and further CancelAsync calls return at once.
        /// </summary>
        private bool cancellationPending;
        private bool cancelled;
        #endregion

        /// <summary>
        /// Fires when task encounters an error
        /// </summary>
        public event TaskProcerssorErrorOccurredHandler TaskProcerssorErrorOccurred;
        

        /// <summary>
        /// Raised for a finished download that passed validation. The two strings are whatever
        /// ValidationHelper filled in.
        /// </summary>
        public delegate void DownloadingCompleatedHandler(TaskProcessor sender, Task task, string formatString, string lengthString);

        public delegate void ConvertationCompleatedHandler(TaskProcessor sender, Task task, MediaFileProjection projection);

        /// <summary>
        /// Fires when single media file ready or removed from queue
        /// </summary>
        public event DownloadingCompleatedHandler DownloadingCompleated;
        
        /// <summary>
        /// Fires when single media file ready or removed from queue
        /// </summary>
        public event ConvertationCompleatedHandler ConvertationCompleated;

        /// <summary>
        /// Raised with the projection when an unsuccessful conversion, failed or cancelled, was the
        /// last running component. It fires just before WorkCompleated(false).
        /// </summary>
        public event ConvertationCompleatedHandler Canceled;

        

        /// <summary>
        /// Fires when TaskProcessor progress changes
        /// </summary>
        public event ProgressChangedHandler ProgressChanged;
        
        
        /// <summary>
        /// Fires when some media file projection conversion progress changed
        /// </summary>
        public event EventHandler<MediaFileProjectionArgs> ProjectionConversionProgressChanged;

        /// <summary>
        /// Fires when the TaskProcessor complete operations
        /// </summary>
        public event WorkCompleatedHandler WorkCompleated;

        /// <summary>
        /// Raised by CancelAsync once for every task in the batch, with a null projection.
        /// </summary>
        public event ConvertationCompleatedHandler Canceled2;


        /// <summary>
        /// TaskProcessorClass
        /// </summary>
        /// <param name="tasks"></param>
        public TaskProcessor(IEnumerable<Task> tasks)
        {
            runningComponents = new List<IAsync>();
            
            tasksDictionary = new Dictionary<int, Task>();

            // Example: three tasks get Ids 1, 2 and 3. Any Id already set on a task is
            // overwritten.
            foreach (Task task in tasks)
            {
                task.Id = (lastTaskId = lastTaskId + 1);
                tasksDictionary.Add(task.Id, task);
            }

           guiTaskToTasksDictionary = new Dictionary<int, List<int>>();

           // Groups the new ids by GuiTaskId. For example, GUI ids 7, 7 and 9 give {7: [1, 2], 9:
           // [3]}.
           foreach (Task task in tasks)
            {
                if (!guiTaskToTasksDictionary.ContainsKey(task.GuiTaskId))
                {
                    List<int> taskIds = new List<int>();

                    taskIds.Add(task.Id);

                    guiTaskToTasksDictionary.Add(task.GuiTaskId, taskIds);

                    continue;
                }

                guiTaskToTasksDictionary[task.GuiTaskId].Add(task.Id);
            }
           
           // The map can only be empty when the collection had no tasks, so an empty batch is
           // rejected.
           if (guiTaskToTasksDictionary.Count==0) 
           {
                throw new InvalidOperationException("Can't get guiTasksIds form tasks collection");
           }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so callers see the same Task objects that the
        /// callbacks update.
        /// </summary>
        public Dictionary<int, Task> TasksDictionary
        {
            get { return tasksDictionary; }
        }
        /// <summary>
        /// Every task is started under the lock, so no component callback can run its completion
        /// check until all tasks have started. A check failure thrown by RunTask ends the loop, and
        /// later tasks are not started.
        /// </summary>
        public void RunAsync()
        {
            lock (taskProcessorLock)
            {
                foreach (int taskKey in tasksDictionary.Keys)
                {
                    RunTask(tasksDictionary[taskKey]);
                }

                // If nothing is running, for example because every conversion start failed and was
                // reported, completion is raised here, since no callback will do it.
                if (runningComponents.Count == 0)
                {
                    DoWorkCompleated(false);
                }
            }
        }

        /// <summary>
        /// Checks a task and routes it. A local source always goes to conversion; otherwise the web
        /// source is downloaded. Invalid tasks throw directly instead of going through DoException.
        /// </summary>
        private void RunTask(Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            if (task.Id < 1)
            {
                throw new TaskProcessorException("Invalid TaskId");
            }
            if (task.GuiTaskId < 1)
            {
                throw new TaskProcessorException("Invalid GuiTaskId");
            }
            if (task.LocalSource == null && task.WebSource == null)
            {
                throw new TaskProcessorException(string.Format("Task #{0} has both LocalSource and WebSource null", task.Id));
            }
            // A task without a web source can only be converted, so it needs at least one
            // projection.
            if (task.WebSource == null)
            {
                if (task.Projections == null || task.Projections.Count == 0)
                {
                    throw new TaskProcessorException(string.Format("Task {0} has no Projections and WebSource", task.Id));
                }
            }
            // When a task has both sources, it takes the local path and its web source is ignored.
            if (task.LocalSource != null)
            {
                if (string.IsNullOrEmpty(task.LocalSource.FileName))
                {
                    throw new TaskProcessorException(string.Format("Task #{0} has invalid LocalSource Filename", task.Id));
                }
                RunConverting(task);
                return;
            }

            if (string.IsNullOrEmpty(task.WebSource.Url))
            {
                throw new TaskProcessorException(string.Format("Task #{0} has invalid WebSource Url", task.Id));
            }
            if (string.IsNullOrEmpty(task.WebSource.TargetFilename))
            {
                throw new TaskProcessorException(string.Format("Task #{0} has invalid WebSource TargetFilename", task.Id));
            }

            RunDownloading(task);

        }
        
        /// <summary>
        /// Appends the task and tries to start it at once. If another task is already converting,
        /// the call only queues it.
        /// </summary>
        private void AddConversionTaskToQueue(Task task)
        {
            queuedTasks.Add(task);

            RunNextConversionTask();
        }

        /// <summary>
        /// With TaskInProgress cleared, RunNextConversionProjection starts nothing more when the
        /// running converter reports back.
        /// </summary>
        private void ClearQueue()
        {
            TaskInProgress = null;
            queuedTasks.Clear();
        }

        /// <summary>
        /// Runs next conversion task, then runs first task projection.
        /// </summary>
        private void RunNextConversionTask()
        {
            // Only one task converts at a time. A new one is taken only when none is in progress.
            if (TaskInProgress == null && queuedTasks.Count > 0)
            {
                // Copies the projection list, so projections can be removed as they start without
                // changing task.Projections, which the callbacks still search by id.
                TaskInProgress = new TaskInProgressInfo
                    {
                        Id = queuedTasks[0].Id,
                        Projections = new List<MediaFileProjection>(),
                        LocalSource = queuedTasks[0].LocalSource
                    };
                TaskInProgress.Projections.AddRange(queuedTasks[0].Projections);
                Task task = queuedTasks[0];
                queuedTasks.RemoveAt(0);

                // If the first converter cannot be started, the task is reported and the next
                // queued task is tried. This repeats until one starts or the queue is empty.
                try
                {
                    RunNextConversionProjection();
                }
                catch (Exception exc)
                {
                    TaskInProgress = null;
                    DoException(task, new TaskProcessorException(string.Format("Error converting file: \"{0}\"", task.LocalSource.FileName), exc));
                    RunNextConversionTask();
                }
            }
        }

        /// <summary>
        /// Runs next projection in TaskInProgress task
        /// </summary>
        private void RunNextConversionProjection()
        {
            // Starts one converter for the first remaining projection. When none remain, the task
            // is finished and the next queued task begins.
            if (TaskInProgress != null)
            {
                if (TaskInProgress.Projections.Count > 0)
                {
                    Converter.Converter converter = new Converter.Converter(TaskInProgress.Id, TaskInProgress.LocalSource.FileName, TaskInProgress.Projections[0], UserActionRequieredCallback);
                    // Removing the projection as it starts makes the next call move on to the
                    // following one.
                    TaskInProgress.Projections.RemoveAt(0);

                    converter.ProgressChanged += ConverterProgressChanged;
                    converter.WorkCompleated += ConverterWorkCompleated;
                    converter.RunAsync();
                    // Counts as running until ConverterWorkCompleated removes it.
                    runningComponents.Add(converter);

                    return;
                }
                TaskInProgress = null;
                RunNextConversionTask();
            }
        }
        

        /// <summary>
        /// Working copy of the task being converted: its id for the callbacks, its source file and
        /// the projections not yet started.
        /// </summary>
        class TaskInProgressInfo
        {
            public int Id { get; set; }
            public List<MediaFileProjection> Projections { get; set; }
            public LocalSource LocalSource { get; set; }
        }

        private TaskInProgressInfo TaskInProgress { get; set; }

        /// <summary>
        /// Errors from queueing or starting a conversion are passed to DoException instead of being
        /// thrown straight to RunTask's caller.
        /// </summary>
        private void RunConverting(Task task)
        {
            try
            {
                AddConversionTaskToQueue(task);
            }
            catch (Exception exc)
            {
                DoException(task, exc);
            }
        }



        /// <summary>
        /// Resolves the page URL to a direct movie URL through MovieFinder, then starts a
        /// Downloader that writes to TargetFilename. A failed lookup throws out of RunTask.
        /// </summary>
        private void RunDownloading(Task task)
        {
            Movie movie = MovieFinder.MovieFinder.GetMovie(task.WebSource.Url, false);
            if (movie == null || string.IsNullOrEmpty(movie.MovieUrl))
            {
                throw new MovieFinderException(string.Format("Cant get movie for url {0}, task={1}", task.WebSource.Url, task.Id));
            }

            Downloader.Downloader downloader;
            // A previous DownloadingResult on the web source is passed to the Downloader through
            // its longer constructor.
            if (task.WebSource.LastDownloadingResult != null)
            {
                downloader = new Downloader.Downloader(task.Id, movie.MovieUrl, task.WebSource.TargetFilename, GetOptimalSectionsCount(movie), task.WebSource.LastDownloadingResult, UserActionRequieredCallback);
            }
            else
            {
                downloader = new Downloader.Downloader(task.Id, movie.MovieUrl, task.WebSource.TargetFilename, GetOptimalSectionsCount(movie), UserActionRequieredCallback);
            }


            downloader.ProgressChanged += DownloaderProgressChanged;
            downloader.WorkCompleated += DownloaderWorkCompleated;
            // Registered before RunAsync, so the completion handler can remove it even if the
            // component reports back on this thread before RunAsync returns.
            runningComponents.Add(downloader);
            downloader.RunAsync();
        }

        /// <summary>
        /// The count passed to the Downloader is 2 for MovieFinderSolution and 3 for any other
        /// defined solution. An undefined solution throws.
        /// </summary>
        private static int GetOptimalSectionsCount(Movie movie)
        {
            if (movie == null)
            {
                throw new ArgumentNullException("movie");
            }

            if (movie.SolutionId == MovieFinderSolutionId.UndefinedSlutionId)
            {
                throw new InvalidOperationException("Unexpected solution type");
            }

            if (movie.SolutionId == MovieFinderSolutionId.MovieFinderSolution) {
                return 2;
            }

            return 3;
        }

        /// <summary>
        /// Sets registry as Completed, raises WorkCompleated if all registry tasks were completed.
        /// Handles WorkCompleated event from Downloader
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="result"></param>
        private void DownloaderWorkCompleated(object sender, IAsyncWorkResult result)
        {
            lock (taskProcessorLock)
            {
                // Removed first, so the emptiness checks below count only the other components.
                runningComponents.Remove((IAsync) sender);
                DownloadingResult loadingResult = (DownloadingResult) result;
                
                Task task = tasksDictionary[loadingResult.TaskId];

                if (loadingResult.Success)
                {
                    // After cancellation, a successful download is neither validated nor
                    // converted; only the final completion is raised.
                    if (cancellationPending)
                    {
                        if (runningComponents.Count == 0)
                        {
                            DoWorkCompleated(false);
                        }
                        return;
                    }

                    task.DownloadingPercents = 100;
                    // The downloaded file becomes the task's local source, which conversion then
                    // reads.
                    task.LocalSource = new LocalSource(task.WebSource.TargetFilename);
                    
                    bool validated = ValidateAfterDownload(task);
                    // Conversion may add a converter to runningComponents, so the check below
                    // fires only when nothing else is pending. Example: one download with two
                    // projections leaves a converter running, and WorkCompleated waits for
                    // ConverterWorkCompleated.
                    if (validated && task.Projections != null && task.Projections.Count > 0)
                    {
                        RunConverting(task);
                    }

                    if (runningComponents.Count == 0)
                    {
                        DoWorkCompleated(validated);
                    }
                    return;
                }

                // A cancelled download is not reported as an error.
                if (!result.Cancelled)
                {
                    DoException(task, new TaskProcessorException((string.Format("Error downloading file: \"{0}\"", task.WebSource.Url)), ((Downloader.Downloader) sender).Exception));
                }

                if (runningComponents.Count == 0)
                {
                    DoWorkCompleated(false);
                }
                
            }   
        }

        /// <summary>
        /// Validates media file downloaded by task.WebSource.TargetFilename, sets DownloadingResult (if validation is Ok) and raises exception if not
        /// </summary>
        /// <param name="task"></param>
        /// <returns>True if validation is Ok, False if not (exception will be raised then)</returns>
        private bool ValidateAfterDownload(Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            string fileName = task.WebSource.TargetFilename;
            string formatString = string.Empty;
            string lengthString = string.Empty;

            // The helper fills formatString and lengthString through ref. They are passed on only
            // when the result is Ok.
            ValidationHelper.ValidationMediaResult validationResult = ValidationHelper.ValidateMediaFile(fileName, ref formatString, ref lengthString);

            switch (validationResult)
            {
                case ValidationHelper.ValidationMediaResult.Ok:
                    if (DownloadingCompleated != null)
                    {
                        DownloadingCompleated(this, task, formatString, lengthString);
                    }
                    return true;
                case ValidationHelper.ValidationMediaResult.FileNotFound:
                    DoException(task, new TaskProcessorException(string.Format("Mediafile not found after downloading: \"{0}\"", fileName)));
                    break;    
                case ValidationHelper.ValidationMediaResult.IncorrectMediaFile:
                    DoException(task, new TaskProcessorException(string.Format("Downloaded mediafile corrupted or format is not supported: \"{0}\"", task.WebSource.Url)));
                    break;
                default:
                    // Any other result value throws.
                    throw new InvalidOperationException("Invalid validation result");
            }
            return false;
        }

        /// <summary>
        /// Sends errors to TaskProcerssorErrorOccurred. With no subscriber, the exception is thrown
        /// to the caller, which may be a component callback.
        /// </summary>
        private void DoException(Task task, Exception exc)
        {
            if (TaskProcerssorErrorOccurred == null)
            {
                throw exc;    
            }

            TaskProcerssorErrorOccurred(this, task, exc);
        }

        
        /// <summary>
        /// Handles the progress of downloading operation (raises public ProgressChanged in turn)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="asyncProgress"></param>
        private void DownloaderProgressChanged(object sender, IAsyncProgress asyncProgress)
        {
            // Stores the download percent on the task, then reports the combined progress.
            lock (taskProcessorLock)
            {
                DownloadingProgress loadingProgress = (DownloadingProgress)asyncProgress;
                Task task = tasksDictionary[loadingProgress.TaskId];

                task.DownloadingPercents = asyncProgress.Percents;

                ReportProgress();
            }
        }

        /// <summary>
        /// Nothing is reported when there is no subscriber, or once cancellation has begun.
        /// </summary>
        private void ReportProgress()
        {
            if (ProgressChanged == null || cancellationPending || cancelled)
            {
                return;
            }

            // Builds progress per GUI task from the two dictionaries, plus one overall percentage
            // across all tasks.
            TaskProcessorProgress taskProcessorProgress = new TaskProcessorProgress
                                                          {
                                                              GuiTasksProgressDictionary = TaskProcessorProgressHelper.GuiTasksProgressDictionary(tasksDictionary, guiTaskToTasksDictionary),
                                                              
                                                              Percents = TaskProcessorProgressHelper.GetTasksProgressPercents(tasksDictionary.Values)
                                                          };
            
            ProgressChanged(this, taskProcessorProgress);
        }
        
        /// <summary>
        /// Sets the respective media file projection conversing as complete, raises event WorkCompeated if all of task is copmleted.
        /// Handles Compleated event from convertor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="result"></param>
        private void ConverterWorkCompleated(object sender, IAsyncWorkResult result)
        {
            // This method have to be syncronized, so Converted removing don't interfere with other work

            lock (taskProcessorLock)
            {
                // Starts the next projection before the finished converter is removed. While
                // conversion work remains, the running list never empties, so completion is not
                // raised early.
                RunNextConversionProjection();

                runningComponents.Remove((Converter.Converter) sender);
                
                ConvertingResult convertingResult = (ConvertingResult) result;

                Task task = tasksDictionary[convertingResult.TaskId];
                // The projection is found by the result's ProjectionId in task.Projections.
                // Conversion does not remove entries from that list, so it still holds every
                // projection.
                MediaFileProjection projection = convertingResult.ProjectionId.GetById(task.Projections);

                if (projection == null)
                {
                    DoException(task, new TaskProcessorException(string.Format("Can't find projection with id #{0}", task.Id)));
                    return;
                }

                if (convertingResult.Success)
                {
                    // A finished projection keeps Compleated and no longer carries a percent.
                    projection.Compleated = true;
                    projection.ConvertingPercents = null;

                    OnConvertationCompleated(task, projection);

                    if (runningComponents.Count == 0)
                    // After all work is complete (runningComponents = empty, the status Compleated is already set)
                    {
                        DoWorkCompleated(true);
                        return;
                    }
                }
                else
                {
                    // A conversion that failed without being cancelled is reported, and its
                    // partial output file is deleted.
                    if (!result.Cancelled)
                    {
                        DoException(task, new TaskProcessorException((string.Format("Error converting file: \"{0}\"->\"{1}\"", task.LocalSource.FileName, projection.FileName)), ((Converter.Converter) sender).Exception));
                        FileHelper.DeleteFileIfExists(projection.FileName);
                    }
                    
                    // Canceled fires here for any unsuccessful final conversion, whether it failed
                    // or was cancelled.
                    if (runningComponents.Count == 0)
                    {
                        if (Canceled != null)
                        {
                            Canceled(this, task, projection);
                        }
                        DoWorkCompleated(false);
                        return;
                    }
                }
                
            }

        }
        
        /// <summary>
        /// Raises event WorkCompleated
        /// </summary>
        /// <param name="success">Was all the task completed successfully?</param>
        private void DoWorkCompleated(bool success)
        {
            // The first completion after CancelAsync records the cancellation, so this result and
            // any later ones carry Cancelled = true.
            if (cancellationPending)
            {
                cancelled = true;
                cancellationPending = false;
            }
            
            // Tasks holds the live task objects from the dictionary.
            TaskProcessorWorkResult workResult = new TaskProcessorWorkResult
                                                 {
                                                     Tasks = tasksDictionary.Values,
                                                     Cancelled = cancelled, 
                                                     Success = success
                                                 };

            if (WorkCompleated != null)
            {
                WorkCompleated(this, workResult);
            }
        }

        /// <summary>
        /// Raises ProgressChanged, 
        /// sets the respective media file projection progress,
        /// (private) sets the respective task procecssing progress)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="asyncProgress"></param>
        private void ConverterProgressChanged(object sender, IAsyncProgress asyncProgress)
        {
            // This method have to be synchronized, so working with Projection doesn't interfare with other jobs
            lock (taskProcessorLock)
            {
                // Updates the projection's percent, raises the per-projection event, then reports
                // the combined progress.
                ConvertingProgress convertingProgress = (ConvertingProgress)asyncProgress;
                Task task = tasksDictionary[convertingProgress.TaskId];
                MediaFileProjection projection = convertingProgress.ProjectionId.GetById(task.Projections);
                if (projection == null)
                {
                    DoException(task, new TaskProcessorException(string.Format("Can't find projection with id #{0}", task.Id)));
                    return;
                }
                projection.ConvertingPercents = convertingProgress.Percents;

                OnProjectionConversionProgressChanged(new MediaFileProjectionArgs { Projection = projection, GuiTaskId = task.GuiTaskId});
                ReportProgress();
            }
        }

        /// <summary>
        /// Sets the CancellationPending flag, cancels all running components
        /// </summary>
        public void CancelAsync()
        {
            IAsync[] components;
            // The flags and the queue are changed under the lock. The running components are
            // copied here because their callbacks change runningComponents.
            lock (taskProcessorLock)
            {
                if (cancellationPending || cancelled)
                {
                    return;
                }

                cancellationPending = true;
                ClearQueue();
                components = runningComponents.ToArray();
            }

            // Components are cancelled outside the lock, so their completion callbacks, which take
            // the same lock, are not held up by this method. The most recently added component is
            // cancelled first.
            for (int i = components.Length; i > 0; i--)
            {
                components[i - 1].CancelAsync();
            }

            // Canceled2 is raised for every task, including those already finished.
            foreach (int taskKey in tasksDictionary.Keys)
            {
                OnCanceled2(tasksDictionary[taskKey]);
            }
        }

        /// <summary>
        /// Only converters count. Returns true when a running converter belongs to the first task
        /// found with this GUI id; downloads are not checked.
        /// </summary>
        public bool ContainsTask(int guiTaskId)
        {
            lock (taskProcessorLock)
            {
                for (int i = 0; i < runningComponents.Count; i++)
                {
                    Converter.Converter converter = runningComponents[i] as Converter.Converter;
                    int taskId = GetTaskIdByGuiTaskId(guiTaskId);
                    if (taskId == -1) return false;
                    if (converter != null && converter.TaskId.Equals(taskId))
                    {
                        return true;
                    }
                }
            }
            return false;   
        }

        /// <summary>
        /// Linear search that returns the first matching task id, or -1. When several tasks share a
        /// GUI id, only one of them is returned.
        /// </summary>
        private int GetTaskIdByGuiTaskId(int guiTaskId)
        {
            foreach (KeyValuePair<int, Task> valuePair in tasksDictionary)
            {
                if (valuePair.Value.GuiTaskId.Equals(guiTaskId))
                {
                    return valuePair.Key;
                }
            }

            return -1;
        }

        /// <summary>
        /// Cancels the running converter of the first task matching this GUI id. Downloads and
        /// queued tasks are left alone, and the converter's completion callback handles the rest.
        /// </summary>
        public void CancelTask(int guiTaskId)
        {
            lock (taskProcessorLock)
            {
                for (int i = 0; i < runningComponents.Count; i++)
                {
                    Converter.Converter converter = runningComponents[i] as Converter.Converter;
                    int taskId = GetTaskIdByGuiTaskId(guiTaskId);
                    if (taskId == -1) return;

                    if (converter != null && converter.TaskId.Equals(taskId))
                    {
                        converter.CancelAsync();
                        return;
                    }
                }
            }
        }

        private void OnConvertationCompleated(Task task, MediaFileProjection projection)
        {
            if (ConvertationCompleated != null)
            {
                ConvertationCompleated(this, task, projection);
            }
        }

        /// <summary>
        /// The projection argument is null because the cancellation covers the whole task.
        /// </summary>
        private void OnCanceled2(Task task)
        {
            if (Canceled2 != null)
            {
                Canceled2(this, task, null);
            }
        }

        /// <summary>
        /// Event data that pairs a projection with its task's GUI id.
        /// </summary>
        public class MediaFileProjectionArgs : EventArgs
        {
            public MediaFileProjection Projection { get; set; }
            public int GuiTaskId { get; set; }
        }

        

        private void OnProjectionConversionProgressChanged(MediaFileProjectionArgs e)
        {
            if (ProjectionConversionProgressChanged != null)
            {
                ProjectionConversionProgressChanged(this, e);
            }
        }

        /// <summary>
        /// Passed to every Downloader and Converter this processor creates.
        /// </summary>
        public UserActionRequieredCallback UserActionRequieredCallback { get; set; }

        public Exception Exception
        {
            get { return exception; }
            set { exception = value; }
        }
    }
}
