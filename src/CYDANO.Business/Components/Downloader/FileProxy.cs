/*
 * Keeps one shared FileStream per file name in a process-wide static table so several section
 * downloaders can write into the same file. OpenFile must come before WriteToFile or CloseFile for
 * that name, and every access runs under one lock.
 */
using System.Collections.Generic;
using System.IO;
using System;

namespace CYDANO.Business.Components.Downloader
{
    public class FileProxy
    {
        private static readonly object filesDictionaryLock = new object();

        private static readonly Dictionary<string, FileStream> openedFiles = new Dictionary<string, FileStream>();
        /// <summary>
        /// Called only with filesDictionaryLock held; throws when the name is not open.
        /// </summary>
        private static FileStream GetFileStream(string fileName)
        {
            FileStream fileStream;

            if (!openedFiles.TryGetValue(fileName, out fileStream))
            {
                throw new InvalidOperationException(string.Format("File \"{0}\" is not opened", fileName));
            }

            return fileStream;
        }

        /// <summary>
        /// A name can be open once at a time. An existing file is opened whatever createNew says; a
        /// missing one is created only when createNew is true.
        /// </summary>
        public static void OpenFile(string fileName, bool createNew)
        {
            FileStream fileStream;

            lock (filesDictionaryLock)
            {
                if (openedFiles.ContainsKey(fileName))
                {
                    throw new InvalidOperationException(string.Format("File \"{0}\" is already opened", fileName));
                }

                if (!File.Exists(fileName))
                {
                    if (!createNew)
                    {
                        throw new InvalidOperationException(string.Format("File \"{0}\" is not exists", fileName));
                    }
                    fileStream = new FileStream(fileName, FileMode.CreateNew, FileAccess.ReadWrite);
                }
                else
                {
                    fileStream = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite);
                }

                openedFiles.Add(fileName, fileStream);
            }
        }
        public static void CloseFile(string fileName)
        {
            FileStream fileStream;

            lock (filesDictionaryLock)
            {
                if (!openedFiles.TryGetValue(fileName, out fileStream))
                {
                    throw new InvalidOperationException(string.Format("Stream \"{0}\" is not exists", fileName));
                }

                openedFiles.Remove(fileName);

                fileStream.Close();
            }
        }

        /// <summary>
        /// Seek, write and flush share the lock because all sections use one stream position;
        /// otherwise another writer could move it between this seek and write.
        /// </summary>
        public static void WriteToFile(string fileName, long position, byte[] buffer, int count)
        {
            FileStream fileStream;

            lock (filesDictionaryLock)
            {
                fileStream = GetFileStream(fileName);

                fileStream.Seek(position, SeekOrigin.Begin);
                fileStream.Write(buffer, 0, count);
                fileStream.Flush();
            }
        }
    }
}
