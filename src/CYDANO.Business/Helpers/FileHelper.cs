/*
 * Resolves application folders from the appPath and appName settings and builds file names inside
 * them. GetProfileXmlFilename goes through GetAppCommonFolder, which creates the per-user
 * application data folder on demand and yields null when appName is unset. GetUniqueFilename picks
 * a free name by probing both the disk and a set supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace CYDANO.Business.Helpers
{
    public class FileHelper
    {
        private const string ProfileXmlFilename = "profiles.xml";
        
        public static string GetApplicationDirectory()
        {
            // A configured appPath wins; otherwise the folder containing the executing assembly is
            // used.
            return ConfigurationManager.AppSettings["appPath"] ?? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static string GetAppCommonFolder(bool createIfNotExists)
        {
            var appName = ConfigurationManager.AppSettings["appName"];
            // A missing or empty appName yields null rather than the bare application data root.
            if (string.IsNullOrEmpty(appName))
                return null;

            var folderName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appName);

            if (createIfNotExists)
                CreateFolderIfNotExists(folderName);
            return folderName;
        }

        public static string GetUniqueFilename(string folder, string fileName, string extension, ICollection<string> takenFileNames)
        {
            if (string.IsNullOrEmpty(folder))
                throw new ArgumentException("folder");
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("fileName");
            if (extension == null)
                throw new ArgumentNullException("extension");

            var file = string.Format("{0}.{1}", fileName, extension);
            var checkFile = Path.Combine(folder, file);

            // The counter starts at 1, so "clip" with "mp4" tries clip.mp4, then clip(1).mp4,
            // clip(2).mp4, and so on, until neither the disk nor takenFileNames has the path.
            var i = 1;
            while (File.Exists(checkFile) || takenFileNames.Contains(checkFile))
            {
                file = string.Format("{0}({1}).{2}", fileName, i, extension);
                checkFile = Path.Combine(folder, file);
                i++;
            }
            // Recording the chosen path lets later calls that share the collection skip it before
            // the file exists.
            takenFileNames.Add(checkFile);
            return checkFile;
        }

        private static void CreateFolderIfNotExists(string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
                throw new ArgumentException("folderName");
            if (!Directory.Exists(folderName))
                Directory.CreateDirectory(folderName);
        }
        public static void DeleteFileIfExists(string fileName)
        {
            var fileInfo = new FileInfo(fileName);
            if (fileInfo.Exists)
                fileInfo.Delete();
        }

        public static string GetProfileXmlFilename()
        {
            var commonFolder = GetAppCommonFolder(true);
            if (commonFolder != null)
                return Path.Combine(commonFolder, ProfileXmlFilename);
            return null;
        }
    }
}
