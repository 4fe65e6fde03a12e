/*
 * Turns the main grid's rows into conversion Task objects, one per row, each built from either a
 * local file or a web source. ConvertGridItemsToTasks checks its inputs, takes each row's own
 * settings or the shared ones, and hands the row to GetLocalTask or GetWebTask according to its
 * Source. Both builders use one takenFileNames list for the whole batch and pass it to every
 * FileHelper.GetUniqueFilename call, so each output name is chosen with the earlier rows' names in
 * view. An empty outputFolder means no fixed folder: web rows then write to My Documents, and
 * local rows write next to their source file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CYDANO.Shared.Data;
using CYDANO.Shared.Data.Downloader;
using CYDANO.Shared.Data.Gui;

namespace CYDANO.Business.Helpers
{
    public class GuiTasksHelper
    {
        /// <summary>
        /// Content-type to file-extension pairs used by GetExtensionFromUrlProbe; the incoming
        /// content type is lower-cased before it is compared with these.
        /// </summary>
        private const string FlvTypeString = "video/x-flv";
        private const string FlvExtension = "flv";
        private const string Mp4TypeString = "video/mp4";
        private const string Mp4Extension = "mp4";

        /// <summary>
        /// Returns the tasks in the same order as the grid rows. Throws on null arguments, on an
        /// empty row collection, on a non-empty outputFolder that does not exist, and on a row
        /// whose Source is neither Local nor Web; in that last case no list is returned, even if
        /// earlier rows succeeded.
        /// </summary>
        public static ICollection<Task> ConvertGridItemsToTasks(ICollection<MainGridViewItem> gridViewItems, ConvertationSettings commonConvertationSettings, string outputFolder)
        {
            if (gridViewItems == null) throw new ArgumentNullException("gridViewItems");
            if (commonConvertationSettings == null) throw new ArgumentNullException("commonConvertationSettings");
            if (outputFolder == null) throw new ArgumentNullException("outputFolder");

            // An empty string is allowed here and is resolved per row later; only a named folder
            // must already exist.
            if (outputFolder != string.Empty && !Directory.Exists(outputFolder))
                throw new InvalidOperationException("Output folder is not exists");

            if (gridViewItems.Count == 0)
                throw new InvalidOperationException("gridViewItems collection can't be empty");

            List<Task> tasks = new List<Task>();
            // Created once per call, so every row in the batch shares it.
            List<string> takenFileNames = new List<string>();
            foreach (MainGridViewItem gridViewItem in gridViewItems)
            {
                // A row's CustomSettings, when set, replace the common settings for that row only.
                ConvertationSettings convertationSettings = gridViewItem.CustomSettings ?? commonConvertationSettings;

                if (gridViewItem.Source == MainGridViewItem.MediaSource.Local)
                    tasks.Add(GetLocalTask(gridViewItem, convertationSettings, outputFolder, takenFileNames));
                else if (gridViewItem.Source == MainGridViewItem.MediaSource.Web)
                    tasks.Add(GetWebTask(gridViewItem, convertationSettings, outputFolder, takenFileNames));
                else
                    throw new InvalidOperationException(string.Format("Invalid source: {0}", gridViewItem.Source));
            }

            return tasks;
        }

        private static Task GetWebTask(MainGridViewItem gridViewItem, ConvertationSettings convertationSettings, string outputFolder, ICollection<string> takenFileNames)
        {
            if (gridViewItem == null) throw new ArgumentNullException("gridViewItem");
            if (convertationSettings == null) throw new ArgumentNullException("convertationSettings");

            // Unlike the local case, an empty folder falls back to the user's My Documents folder,
            // because a web row with no FileName has no source path to take a directory from.
            if (string.IsNullOrEmpty(outputFolder))
                outputFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            if (!Directory.Exists(outputFolder))
                throw new InvalidOperationException("Can't get output directory name");

            Task task = new Task();
            task.GuiTaskId = gridViewItem.TaskId;

            // The output extension is the entry at DefaultExtensionIndex in the chosen format's
            // Extensions list.
            FormatDescriptor formatDescription = GuiHelper.GetFormat(convertationSettings.FormatId);
            string fileExtension = formatDescription.Extensions[formatDescription.DefaultExtensionIndex];

            //Если файла изначально еще нет, то по указанному url чего-нить будем скачивать.
            if (string.IsNullOrEmpty(gridViewItem.FileName))
            {
                // The download target is named "<safe short name> [source]", with an extension
                // guessed from the probed content type. For example, a row named "Clip" with a
                // video/mp4 response gets "Clip [source]" and "mp4"; an unrecognized type gives an
                // empty extension.
                string sourceFileName = FileHelper.GetUniqueFilename(outputFolder, string.Format("{0} [source]", StringHelper.MakeFileNameSafe(gridViewItem.ShortName)), GetExtensionFromUrlProbe(gridViewItem.MovieUrlProbe), takenFileNames);
                task.WebSource = new WebSource(gridViewItem.Url, sourceFileName, null);
            }
            else
            {
                // A row that already has a file is used as local input, so a download-only task
                // would have nothing to do; the SkipConvertation check below rejects that case.
                task.LocalSource = new LocalSource(gridViewItem.FileName);

                if (convertationSettings.SkipConvertation)
                    throw new InvalidOperationException("This task already have LocalSource and cannot have SkipConvertation = true");
            }

            task.Projections = new List<MediaFileProjection>();

            // With SkipConvertation the task keeps an empty Projections list and only performs the
            // download; otherwise it gets a single projection with Id 1 in the output folder.
            if (!convertationSettings.SkipConvertation)
            {
                MediaFileProjection projection = new MediaFileProjection();
                projection.Id = 1;
                projection.ConvertationSettings = convertationSettings;
                projection.FileName = FileHelper.GetUniqueFilename(outputFolder, StringHelper.MakeFileNameSafe(gridViewItem.ShortName), fileExtension, takenFileNames);

                task.Projections.Add(projection);
            }

            return task;
        }

        /// <summary>
        /// Always builds exactly one projection with Id 1. A local row must be converted, so
        /// SkipConvertation is rejected.
        /// </summary>
        private static Task GetLocalTask(MainGridViewItem gridViewItem, ConvertationSettings convertationSettings, string outputFolder, ICollection<string> takenFileNames)
        {
            if (gridViewItem == null) throw new ArgumentNullException("gridViewItem");
            if (convertationSettings == null) throw new ArgumentNullException("convertationSettings");

            if (convertationSettings.SkipConvertation)
                throw new InvalidOperationException("Local task cannot have SkipConvertation = true");

            Task task = new Task();
            task.GuiTaskId = gridViewItem.TaskId;

            task.LocalSource = new LocalSource(gridViewItem.FileName);
            task.Projections = new List<MediaFileProjection>();

            MediaFileProjection projection = new MediaFileProjection();
            projection.Id = 1;

            projection.ConvertationSettings = convertationSettings;

            FormatDescriptor formatDescription = GuiHelper.GetFormat(convertationSettings.FormatId);
            string fileExtension = formatDescription.Extensions[formatDescription.DefaultExtensionIndex];

            string fileOutputDir;

            // With no explicit folder the output goes beside the source file.
            // Path.GetDirectoryName returns null for a root path or a null FileName, and the next
            // check turns that into an exception.
            if (outputFolder != string.Empty)
                fileOutputDir = outputFolder;
            else
                fileOutputDir = Path.GetDirectoryName(gridViewItem.FileName);

            if (fileOutputDir == null || !Directory.Exists(fileOutputDir))
                throw new InvalidOperationException("Can't get output directory name");

            projection.FileName = FileHelper.GetUniqueFilename(fileOutputDir, StringHelper.MakeFileNameSafe(gridViewItem.ShortName), fileExtension, takenFileNames);

            task.Projections.Add(projection);

            return task;
        }

        /// <summary>
        /// Maps a probe's content type to an extension without regard to case, so "VIDEO/MP4" gives
        /// "mp4". A null probe, a missing type or any other type gives an empty string.
        /// </summary>
        public static string GetExtensionFromUrlProbe(WebResponseData webResponseData)
        {
            if (webResponseData == null || string.IsNullOrEmpty(webResponseData.ContentType))
                return string.Empty;

            switch (webResponseData.ContentType.ToLower())
            {
                case FlvTypeString:
                    return FlvExtension;

                case Mp4TypeString:
                    return Mp4Extension;

                default:
                    return string.Empty;
            }
        }
    }
}
