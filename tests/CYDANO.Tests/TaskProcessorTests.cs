using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CYDANO.Business.Components.MovieFinder;
using CYDANO.Business.Components.TaskProcessor;
using CYDANO.Business.Components.TaskProcessor.Helpers;
using CYDANO.Business.Helpers;
using CYDANO.Shared.Data;
using CYDANO.Shared.Data.Downloader;
using CYDANO.Shared.Data.Gui;
using CYDANO.Shared.Delegates.Callbacks;
using CYDANO.Shared.Interfaces;
using Xunit;
using Task = CYDANO.Shared.Data.Task;

namespace CYDANO.Tests
{
    /// <summary>
    /// Each test runs TaskProcessor on real media files in its own folder and checks the events it
    /// raises.
    /// </summary>
    public class TaskProcessorTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test writes its outputs to a fresh
        /// folder.
        /// </summary>
        private readonly string folder = TestMedia.NewFolder();
        /// <summary>
        /// The first embedded profile; the tests expect it to turn each source into an .mp4 file.
        /// </summary>
        private readonly ConvertationSettings copyToMp4 = ProfileHelper.GetEmbeddedProfiles()[0].ConvertationSettings;

        /// <summary>
        /// Handlers run on the processor's threads, so the lists are filled under the lock on
        /// Events.
        /// </summary>
        private class Run
        {
            public TaskProcessor Processor;
            public IAsyncWorkResult Result;
            public int Completions;
            public readonly List<string> Events = new List<string>();
            public readonly List<Dictionary<int, int>> Progress = new List<Dictionary<int, int>>();
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

            public void Add(string text)
            {
                lock (Events)
                    Events.Add(text);
            }
        }

        private static Run Start(ICollection<Task> tasks)
        {
            var run = new Run { Processor = new TaskProcessor(tasks) };
            // Progress snapshots are added under the same lock as the events.
            run.Processor.ProgressChanged += (sender, progress) => { lock (run.Events) run.Progress.Add(((TaskProcessorProgress)progress).GuiTasksProgressDictionary); };
            run.Processor.DownloadingCompleated += (sender, task, format, length) => run.Add(string.Format("downloaded {0} {1} {2}", task.GuiTaskId, format, length));
            run.Processor.ConvertationCompleated += (sender, task, projection) => run.Add(string.Format("converted {0} {1}", task.GuiTaskId, Path.GetFileName(projection.FileName)));
            run.Processor.TaskProcerssorErrorOccurred += (sender, task, exception) => run.Add(string.Format("error {0} {1}", task.GuiTaskId, exception.Message));
            run.Processor.Canceled2 += (sender, task, projection) => run.Add(string.Format("canceled {0}", task.GuiTaskId));
            // Completions lets a test check that WorkCompleated is raised only once.
            run.Processor.WorkCompleated += (sender, result) => { run.Result = result; Interlocked.Increment(ref run.Completions); run.Done.Set(); };
            // All handlers are attached before the run starts, so no early event is missed.
            TestMedia.Start(run.Processor.RunAsync);
            return run;
        }

        private MainGridViewItem LocalItem(int taskId, string fileName)
        {
            // The " copy" suffix keeps the output apart from its source in the same folder:
            // "first.mp4" becomes "first copy.mp4".
            return new MainGridViewItem { TaskId = taskId, Source = MainGridViewItem.MediaSource.Local, FileName = fileName, ShortName = Path.GetFileNameWithoutExtension(fileName) + " copy" };
        }

        private MainGridViewItem WebItem(int taskId, string url)
        {
            // The probe is taken before the item becomes a task; its content type sets the
            // extension of the downloaded source.
            return new MainGridViewItem { TaskId = taskId, Source = MainGridViewItem.MediaSource.Web, Url = url, ShortName = "web movie", MovieUrlProbe = MovieFinder.GetMovie(url, true).MovieUrlProbe };
        }

        [Fact]
        public void LocalFilesAreConvertedWithProgressForEachItem()
        {
            var items = new[] { LocalItem(1, TestMedia.MakeMovie(folder, "first.mp4", 3)), LocalItem(2, TestMedia.MakeMovie(folder, "second.mp4", 3)) };

            Run run = Start(GuiTasksHelper.ConvertGridItemsToTasks(items, copyToMp4, folder));
            TestMedia.Wait(run.Done);

            Assert.True(run.Result.Success);
            Assert.False(run.Result.Cancelled);
            // The events come in task order, one per item.
            Assert.Equal(new[] { "converted 1 first copy.mp4", "converted 2 second copy.mp4" }, run.Events);
            // At least one snapshot holds both items, with the first already past zero.
            Assert.Contains(run.Progress, progress => progress.Count == 2 && progress[1] > 0);
            Assert.Contains(run.Progress, progress => progress[2] > 0);
            string format = null, length = null;
            Assert.Equal(ValidationHelper.ValidationMediaResult.Ok, ValidationHelper.ValidateMediaFile(Path.Combine(folder, "first copy.mp4"), ref format, ref length));
            Assert.Equal(ValidationHelper.ValidationMediaResult.Ok, ValidationHelper.ValidateMediaFile(Path.Combine(folder, "second copy.mp4"), ref format, ref length));
        }

        [Fact]
        public void ExistingOutputIsOverwrittenWhenTheUserAccepts()
        {
            ICollection<Task> tasks = GuiTasksHelper.ConvertGridItemsToTasks(new[] { LocalItem(1, TestMedia.MakeMovie(folder, "first.mp4", 1)) }, copyToMp4, folder);
            MediaFileProjection projection = Assert.Single(Assert.Single(tasks).Projections);
            // The output exists before the run, so the processor must ask before replacing it.
            File.WriteAllText(projection.FileName, "written since");
            var processor = new TaskProcessor(tasks);
            var asked = new List<string>();
            processor.UserActionRequieredCallback = (object sender, UserActionType type, string[] arguments, out bool accepted) =>
            {
                asked.Add(type + " " + arguments[0]);
                accepted = true;
            };
            var done = new ManualResetEventSlim();
            IAsyncWorkResult result = null;
            processor.WorkCompleated += (sender, workResult) => { result = workResult; done.Set(); };

            TestMedia.Start(processor.RunAsync);
            TestMedia.Wait(done);

            Assert.True(result.Success);
            // It asks exactly once, with the target path as the first argument.
            Assert.Equal(new[] { "OverwriteAsTargetFile " + projection.FileName }, asked);
            // A real movie of over 1000 bytes replaced the 13-byte text.
            Assert.True(new FileInfo(projection.FileName).Length > 1000);
        }

        [Fact]
        public void ConversionsThatCantStartAreReportedAndTheOthersRun()
        {
            string source = TestMedia.MakeMovie(folder, "first.mp4", 1);
            // The three items share one name, so the batch names the outputs "first copy", "first
            // copy(1)" and "first copy(2)".
            var tasks = new List<Task>(GuiTasksHelper.ConvertGridItemsToTasks(new[] { LocalItem(1, source), LocalItem(2, source), LocalItem(3, source) }, copyToMp4, folder));
            // the outputs of the first and the last appear meanwhile, and nobody allows overwriting them
            File.WriteAllText(tasks[0].Projections[0].FileName, "written since");
            File.WriteAllText(tasks[2].Projections[0].FileName, "written since");

            Run run = Start(tasks);
            TestMedia.Wait(run.Done);

            // With no callback set, overwriting is refused. Tasks 1 and 3 fail, but one converted
            // task is enough for Success.
            Assert.True(run.Result.Success);
            Assert.Equal(3, run.Events.Count);
            Assert.StartsWith("error 1 Error converting file", run.Events[0]);
            Assert.StartsWith("error 3 Error converting file", run.Events[1]);
            Assert.Equal("converted 2 first copy(1).mp4", run.Events[2]);

            // none can start
            tasks = new List<Task>(GuiTasksHelper.ConvertGridItemsToTasks(new[] { LocalItem(1, Path.Combine(folder, "gone.mp4")) }, copyToMp4, folder));
            run = Start(tasks);
            TestMedia.Wait(run.Done);
            // When no task succeeds, Success is false.
            Assert.False(run.Result.Success);
            Assert.StartsWith("error 1 Error converting file", Assert.Single(run.Events));
        }

        [Fact]
        public void WebItemIsDownloadedInSectionsThenConverted()
        {
            string url = MovieFinderTests.ServeWatchPage("tasks1", "18");
            byte[] movie = File.ReadAllBytes(TestMedia.MakeMovie(folder, "movie.mp4", 3, "640x480", "-c:v mpeg4 -b:v 4M -c:a aac"));
            SiteServer.Resource resource = SiteServer.Instance.Serve(MovieFinderTests.MovieUrl("tasks1", "18"), movie, "video/mp4");
            // The delay slows the download enough that it is fetched in range requests.
            resource.DelayMilliseconds = 5;

            Run run = Start(GuiTasksHelper.ConvertGridItemsToTasks(new[] { WebItem(1, url) }, copyToMp4, folder));
            TestMedia.Wait(run.Done);

            Assert.True(run.Result.Success);
            Assert.True(resource.RangeRequests > 0);
            Assert.Equal(new[] { "downloaded 1 MP4 00:00:03", "converted 1 web movie.mp4" }, run.Events);
            // The download is kept byte for byte as the "[source]" file next to the converted one.
            Assert.Equal(movie, File.ReadAllBytes(Path.Combine(folder, "web movie [source].mp4")));
            Assert.True(File.Exists(Path.Combine(folder, "web movie.mp4")));
        }

        [Fact]
        public void DownloadThatIsNotMediaIsReportedAndNotConverted()
        {
            string url = MovieFinderTests.ServeWatchPage("tasks2", "18");
            SiteServer.Instance.Serve(MovieFinderTests.MovieUrl("tasks2", "18"), "<html>This video is not available</html>");

            Run run = Start(GuiTasksHelper.ConvertGridItemsToTasks(new[] { WebItem(1, url) }, copyToMp4, folder));
            TestMedia.Wait(run.Done);

            Assert.False(run.Result.Success);
            string error = Assert.Single(run.Events);
            // An HTML answer in place of the movie is reported as corrupted and never converted.
            Assert.StartsWith("error 1 Downloaded mediafile corrupted", error);
            Assert.False(File.Exists(Path.Combine(folder, "web movie.mp4")));
        }

        [Fact]
        public void AnEarlyFailedTaskDoesNotEndTheWorkWhileTheNextOneStarts()
        {
            string failing = MovieFinderTests.ServeWatchPage("tasks3", "18");
            string slow = MovieFinderTests.ServeWatchPage("tasks4", "18");
            // The second movie is served slowly, so its download is still running when the first
            // task has failed.
            SiteServer.Instance.Serve(MovieFinderTests.MovieUrl("tasks4", "18"), File.ReadAllBytes(TestMedia.MakeMovie(folder, "movie.mp4", 3, "640x480", "-c:v mpeg4 -b:v 4M -c:a aac")), "video/mp4").DelayMilliseconds = 20;
            ICollection<Task> tasks = GuiTasksHelper.ConvertGridItemsToTasks(new[] { WebItem(1, failing), WebItem(2, slow) }, copyToMp4, folder);
            // the first download fails while the second task's page is still being read
            SiteServer.Instance.Get(slow).DelayMilliseconds = 1500;

            Run run = Start(tasks);
            // the second task is downloading: it has no conversion to find or cancel
            Assert.False(run.Processor.ContainsTask(2));
            // Task 2 has no conversion yet, so this cancel leaves it to download and convert.
            run.Processor.CancelTask(2);
            TestMedia.Wait(run.Done);

            Assert.True(run.Result.Success);
            // The failure of task 1 must not raise WorkCompleated before task 2 ends.
            Assert.Equal(1, run.Completions);
            Assert.Equal(3, run.Events.Count);
            Assert.StartsWith("error 1 Error downloading file", run.Events[0]);
            // Both items are named "web movie", so the second output gets "(1)".
            Assert.Equal(new[] { "downloaded 2 MP4 00:00:03", "converted 2 web movie(1).mp4" }, run.Events.GetRange(1, 2));
        }

        [Fact]
        public void CancelDuringAConversionCancelsEachTask()
        {
            // A 60-second H.264 encode keeps the conversion running until the cancel arrives.
            string source = TestMedia.MakeMovie(folder, "long.mp4", 60, "640x480", "-c:v mpeg4 -c:a aac");
            var h264 = new ConvertationSettings(FormatId.Mp4,
                new VideoSettings(VideoCodecId.H264X264, Resolution.SameAsSource, Bitrate.SameAsSource, Framerate.SameAsSource, false, false),
                new AudioSettings(AudioCodecId.StreamCopy, Bitrate.SameAsSource, SampleRate.SameAsSource, Channels.SameAsSource));
            var converting = new ManualResetEventSlim();

            var run = Start(GuiTasksHelper.ConvertGridItemsToTasks(new[] { LocalItem(1, source), LocalItem(2, source) }, h264, folder));
            run.Processor.ProgressChanged += (sender, progress) => converting.Set();
            TestMedia.Wait(converting);
            // The cancel is sent after the first progress event.
            run.Processor.CancelAsync();
            TestMedia.Wait(run.Done, 10);

            Assert.True(run.Result.Cancelled);
            Assert.False(run.Result.Success);
            // Each task reports canceled, including the second one that had not started
            // converting.
            Assert.Equal(new[] { "canceled 1", "canceled 2" }, run.Events);
        }

        [Fact]
        public void ItemsBecomeTasksByTheirSource()
        {
            var probe = new WebResponseData { ContentType = "video/x-flv" };
            var web = new MainGridViewItem { TaskId = 3, Source = MainGridViewItem.MediaSource.Web, Url = "http://www.youtube.com/watch?v=x", ShortName = "a/b: c", MovieUrlProbe = probe };

            Task task = Assert.Single(GuiTasksHelper.ConvertGridItemsToTasks(new[] { web }, copyToMp4, folder));
            Assert.Equal(3, task.GuiTaskId);
            Assert.Null(task.LocalSource);
            Assert.Equal("http://www.youtube.com/watch?v=x", task.WebSource.Url);
            // "/" and ":" are dropped from the name, and the video/x-flv probe gives the source
            // its .flv extension.
            Assert.Equal(Path.Combine(folder, "ab c [source].flv"), task.WebSource.TargetFilename);
            Assert.Equal(Path.Combine(folder, "ab c.mp4"), Assert.Single(task.Projections).FileName);

            // items of one name in one batch get a file each
            var twins = new List<Task>(GuiTasksHelper.ConvertGridItemsToTasks(new[] { web, web }, copyToMp4, folder));
            Assert.NotEqual(twins[0].WebSource.TargetFilename, twins[1].WebSource.TargetFilename);
            Assert.NotEqual(twins[0].Projections[0].FileName, twins[1].Projections[0].FileName);

            var downloadOnly = new ConvertationSettings(FormatId.Mp4, null, null) { SkipConvertation = true };
            // A download-only profile gives a task with no projections.
            Assert.Empty(Assert.Single(GuiTasksHelper.ConvertGridItemsToTasks(new[] { web }, downloadOnly, folder)).Projections);

            MainGridViewItem local = LocalItem(4, Path.Combine(folder, "local.avi"));
            // A local item with nothing to convert, or a target folder that does not exist, is
            // refused.
            Assert.Throws<InvalidOperationException>(() => GuiTasksHelper.ConvertGridItemsToTasks(new[] { local }, downloadOnly, folder));
            Assert.Throws<InvalidOperationException>(() => GuiTasksHelper.ConvertGridItemsToTasks(new[] { local }, copyToMp4, Path.Combine(folder, "missing")));
        }

        [Fact]
        public void ProgressCountsEachDownloadAndProjectionAsOneFile()
        {
            // Each download and each projection counts as one file. A task with LocalSource counts
            // its download as 100, and a Compleated projection counts as 100.
            var notDownloaded = new Task { Id = 1, GuiTaskId = 1, WebSource = new WebSource("http://a", "a", null), DownloadingPercents = 40,
                Projections = new List<MediaFileProjection> { new MediaFileProjection { Id = 1 } } };
            var converting = new Task { Id = 2, GuiTaskId = 2, LocalSource = new LocalSource("b"),
                Projections = new List<MediaFileProjection> { new MediaFileProjection { Id = 1, ConvertingPercents = 50 }, new MediaFileProjection { Id = 2, Compleated = true } } };
            var downloaded = new Task { Id = 3, GuiTaskId = 2, WebSource = new WebSource("http://c", "c", null), LocalSource = new LocalSource("c"), DownloadingPercents = 90,
                Projections = new List<MediaFileProjection> { new MediaFileProjection { Id = 1, ConvertingPercents = 30 } } };
            var tasks = new Dictionary<int, Task> { { 1, notDownloaded }, { 2, converting }, { 3, downloaded } };

            // The six files give (40+0 + 50+100 + 100+30) / 6 = 320 / 6, which rounds down to 53.
            Assert.Equal(53, TaskProcessorProgressHelper.GetTasksProgressPercents(tasks.Values));
            Dictionary<int, int> items = TaskProcessorProgressHelper.GuiTasksProgressDictionary(tasks, new Dictionary<int, List<int>> { { 1, new List<int> { 1 } }, { 2, new List<int> { 2, 3 } } });
            // Item 1 has only task 1: (40+0) / 2 = 20.
            Assert.Equal(20, items[1]);
            // Item 2 has tasks 2 and 3: (50+100+100+30) / 4 = 70.
            Assert.Equal(70, items[2]);
        }
    }
}
