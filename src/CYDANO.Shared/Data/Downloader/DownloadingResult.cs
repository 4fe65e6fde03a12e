/*
 * An immutable outcome of one task's download. Besides the success and cancelled flags, it keeps
 * the per-section state and what the server told about the file, so the result can be stored and
 * handed back later.
 */
using System.Collections.Generic;
using CYDANO.Shared.Interfaces;

namespace CYDANO.Shared.Data.Downloader
{
    /// <summary>
    /// The end of a download, with what a new Downloader needs to resume it
    /// </summary>
    public class DownloadingResult : IAsyncWorkResult
    {
        private readonly int taskId;
        private readonly bool success;
        private readonly bool cancelled;
        /// <summary>
        /// The dictionary reference is stored as it is, not copied, so any later change made
        /// through the caller's reference shows through SectionsDictionary.
        /// </summary>
        private readonly Dictionary<int, DownloadSection> sectionsDictionary;
        /// <summary>
        /// Nullable: a null length is kept apart from a zero one.
        /// </summary>
        private readonly long? contentLength;
        /// <summary>
        /// Three-valued: null stays distinct from false, so "not known" is not read as "not
        /// supported".
        /// </summary>
        private readonly bool? serverSupportsPartialContent;

        public DownloadingResult(int taskId, bool success, bool cancelled, long bytesDownloadedActual, long bytesDownloadedTotal, Dictionary<int, DownloadSection> sectionsDictionary, long? contentLength, bool? serverSupportsPartialContent)
        {
            this.taskId = taskId;
            this.success = success;
            this.cancelled = cancelled;
            this.sectionsDictionary = sectionsDictionary;
            this.contentLength = contentLength;
            this.serverSupportsPartialContent = serverSupportsPartialContent;
        }

        public int TaskId
        {
            get { return taskId; }
        }

        public bool Success
        {
            get { return success; }
        }

        public bool Cancelled
        {
            get { return cancelled; }
        }

        public Dictionary<int, DownloadSection> SectionsDictionary
        {
            get { return sectionsDictionary; }
        }

        public long? ContentLength
        {
            get { return contentLength; }
        }

        public bool? ServerSupportsPartialContent
        {
            get { return serverSupportsPartialContent; }
        }
    }
}
