/*
 * Computes overall progress as a truncated integer percentage, treating each web-source download
 * and each projection conversion as one equally weighted file. GetTasksProgressPercents averages
 * those per-file percents. Its other overload first narrows the tasks to selected ids.
 * GuiTasksProgressDictionary calls that overload once per GUI task to map each GUI task id to a
 * percent.
 */
namespace CYDANO.Business.Components.TaskProcessor.Helpers
{
   #region Using Directives

    using System;
    using System.Collections.Generic;
    using Shared.Data;
    using System.Linq;
    #endregion

    public class TaskProcessorProgressHelper
    {
        /// <summary>
        /// Percent used for a download or conversion that reports no value.
        /// </summary>
        public const int DefaultPercentsIfNotAvailable = 0;
        #region TasksProgress

        /// <summary>
        /// Keeps, in collection order, each task whose Id is in selectedTasks; listed ids with no
        /// matching task are ignored. If nothing matches, the filtered list is empty and the other
        /// overload throws.
        /// </summary>
        public static int GetTasksProgressPercents(ICollection<Task> tasks, List<int> selectedTasks)
        {

            var filteredTasks = new List<Task>(selectedTasks.Count);
            foreach (var task in tasks)
            {
                if (selectedTasks.Contains(task.Id))
                    filteredTasks.Add(task);
            }

            return GetTasksProgressPercents(filteredTasks);
        }

        /// <summary>
        /// Example: one task with a web source at 40% download and two projections, one completed
        /// and one at 10%. filesCount is 3, and the total is 40/3 + 100/3 + 10/3, which returns 50.
        /// </summary>
        public static int GetTasksProgressPercents(ICollection<Task> tasks)
        {
            #region parameters validation

            if (tasks == null)
                throw new ArgumentNullException("tasks");
            if (tasks.Count == 0)
                throw new InvalidOperationException("tasks collection can't be empty");

            #endregion

            int webSourcesCount = 0;
            int projectionsCount = 0;
            foreach (var task in tasks)
            {
                if (task.WebSource != null)
                    webSourcesCount += 1;

                projectionsCount += task.Projections.Count;
            }

            int filesCount = webSourcesCount + projectionsCount;

          

            // If filesCount is zero, neither loop adds anything and the result is 0, so 1.0f /
            // filesCount is never evaluated. The final cast truncates, so 99.9 reports 99.
            double tasksPercent = 0;
           
            foreach (Task task in tasks)
            {
                if (task.WebSource != null)
                {
                    int taskPercent;
                    // A local source means the download is complete, whatever DownloadingPercents
                    // says.
                    if (task.LocalSource != null)
                    {
                        taskPercent = 100;
                    }
                    else
                    {
                        taskPercent = task.DownloadingPercents ?? DefaultPercentsIfNotAvailable;
                    }

                    tasksPercent += taskPercent * (1.0f / filesCount);
                }
            }

            foreach (Task task in tasks)
            {
                foreach (MediaFileProjection mediaFileProjection in task.Projections)
                {
                    int convertingPercent;
                    if (mediaFileProjection.Compleated)
                    {
                        convertingPercent = 100;
                    }
                    else
                    {
                        // Both branches give 0 while DefaultPercentsIfNotAvailable is 0; they
                        // differ only if that constant changes.
                        bool waitingForDownload = task.WebSource != null && task.LocalSource == null;
                        convertingPercent = mediaFileProjection.ConvertingPercents ?? (waitingForDownload ? 0 : DefaultPercentsIfNotAvailable); // if we cannot show percents due to lack of WebSource -> show 0
                    }

                    tasksPercent += convertingPercent * (1.0f / filesCount);
                }
            }

            return (int)tasksPercent;
        }

        /// <summary>
        /// Tasks are matched by each Task's Id, not by the dictionary key. A GUI task whose ids
        /// match no task makes the inner call throw, and the whole map is then lost.
        /// </summary>
        public static Dictionary<int, int> GuiTasksProgressDictionary(Dictionary<int, Task> tasksDictionary, Dictionary<int, List<int>> guiTaskToTasksDictionary)
        {
            #region parameters validation

            if (tasksDictionary == null)
                throw new ArgumentNullException("tasksDictionary");
            if (guiTaskToTasksDictionary == null)
                throw new ArgumentNullException("guiTaskToTasksDictionary");
            if (tasksDictionary.Count == 0)
                throw new InvalidOperationException("tasks dictionary can't be empty");
            if (guiTaskToTasksDictionary.Count == 0)
                throw new InvalidOperationException("guiTaskToTasks dictionary can't be empty");
            #endregion

            var resultDictionary = new Dictionary<int, int>();

            foreach (int guiTaskId in guiTaskToTasksDictionary.Keys)
            {
               

                resultDictionary.Add(guiTaskId, GetTasksProgressPercents(tasksDictionary.Values, guiTaskToTasksDictionary[guiTaskId]));
            }

            return resultDictionary;


        }
        #endregion
    }
}
