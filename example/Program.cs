/*
 * Converts the sources named on the command line with the first stored profile, and prints each
 * result's media information. Each argument after the output folder becomes a grid item: a path to
 * an existing file becomes a local item, and anything else is looked up as a video page.
 * GuiTasksHelper turns the items into tasks for a TaskProcessor. Main then blocks on an event that
 * the WorkCompleated handler sets, and reads the collected file names and the success flag only
 * after that. The exit code is 2 for wrong usage, 1 for a failed lookup or an incomplete run, and
 * 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CYDANO.Business.Components.MovieFinder;
using CYDANO.Business.Components.TaskProcessor;
using CYDANO.Business.Helpers;
using CYDANO.Business.Repositories;
using CYDANO.Shared.Data;
using CYDANO.Shared.Data.Gui;
using CYDANO.Shared.Data.MovieFinder;
using MediaLibrary.AVLib;

namespace CYDANO.Example
{
    /// <summary>
    /// Downloads and converts the given media files and video pages with the first profile, as the GUI did
    /// </summary>
    internal class Program
    {
        private static int Main(string[] args)
        {
            // At least the output folder and one source are needed. Usage errors return 2 so they
            // can be told apart from a failed run, which returns 1.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: CYDANO.Example <output folder> <media file or video page url>...");
                return 2;
            }

            // CreateDirectory also succeeds when the folder exists, and FullName gives the tasks
            // an absolute path even when a relative one was typed.
            string outputFolder = Directory.CreateDirectory(args[0]).FullName;
            var items = new List<MainGridViewItem>();
            for (int i = 1; i < args.Length; i++)
            {
                // Task ids follow the argument positions, so the first source is task 1, the
                // second is task 2, and so on.
                var item = new MainGridViewItem { TaskId = i };
                if (File.Exists(args[i]))
                {
                    item.Source = MainGridViewItem.MediaSource.Local;
                    item.FileName = Path.GetFullPath(args[i]);
                    item.ShortName = Path.GetFileNameWithoutExtension(args[i]);
                }
                else
                {
                    // A single page without a probed movie url stops the whole run with 1 before
                    // any task is started.
                    Movie movie = MovieFinder.GetMovie(args[i], true);
                    if (movie == null || movie.MovieUrlProbe == null)
                    {
                        Console.WriteLine("No movie found at {0}", args[i]);
                        return 1;
                    }

                    item.Source = MainGridViewItem.MediaSource.Web;
                    item.Url = args[i];
                    item.ShortName = movie.Name;
                    item.MovieUrlProbe = movie.MovieUrlProbe;
                    item.SolutionId = movie.SolutionId;
                    Console.WriteLine("{0}: \"{1}\" on {2}", args[i], movie.Name, MovieFinder.GetSolutionName(movie.SolutionId));
                }
                items.Add(item);
            }

            // The same profile settings are applied to every item.
            Profile profile = new ProfileRepository().GetAll()[0];
            Console.WriteLine("Profile: {0}", profile.Name);

            var processor = new TaskProcessor(GuiTasksHelper.ConvertGridItemsToTasks(items, profile.ConvertationSettings, outputFolder));
            var convertedFiles = new List<string>();
            var done = new ManualResetEventSlim();
            bool success = false;
            // Null at the start, so the first report is printed unless its percents are null.
            // After that a line is printed only when the value changes; reports of 5, 5, 6 print
            // 5% and 6%.
            int? lastPercents = null;
            processor.ProgressChanged += (sender, progress) =>
            {
                if (progress.Percents != lastPercents)
                    Console.WriteLine("{0}%", lastPercents = progress.Percents);
            };
            processor.DownloadingCompleated += (sender, task, format, length) => Console.WriteLine("Downloaded {0}: {1}, {2}", task.WebSource.TargetFilename, format, length);
            processor.ConvertationCompleated += (sender, task, projection) =>
            {
                Console.WriteLine("Converted {0}", projection.FileName);
                convertedFiles.Add(projection.FileName);
            };
            processor.TaskProcerssorErrorOccurred += (sender, task, exception) => Console.WriteLine("Error: {0}", exception.Message);
            processor.WorkCompleated += (sender, result) =>
            {
                // A run counts only if the processor reports success and one file was converted
                // per task. For example, two tasks with one ConvertationCompleated give false.
                success = result.Success && convertedFiles.Count == processor.TasksDictionary.Count;
                done.Set();
            };
            processor.RunAsync();
            // Main waits here until WorkCompleated fires, so success and convertedFiles are read
            // only after the handler has set them.
            done.Wait();

            foreach (string fileName in convertedFiles)
            {
                // Each converted file is opened, its media information is printed, and its context
                // is closed before the next one is opened.
                var context = new AVLibContext(fileName);
                Console.Write(MediaInfoHelper.InfoToString(MediaInfoHelper.GetInfo(context.GetFormatContext())));
                context.Close();
            }

            return success ? 0 : 1;
        }
    }
}
