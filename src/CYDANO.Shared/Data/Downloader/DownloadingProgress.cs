/*
 * A download progress report with settable members, unlike the immutable AsyncProgress reports, so
 * one instance can be filled in step by step.
 */
using CYDANO.Shared.Interfaces;

namespace CYDANO.Shared.Data.Downloader
{
    public class DownloadingProgress : IAsyncProgress
    {
        public int TaskId { get; set; }

        public long BytesDownloaded { get; set; }

        /// <summary>Bytes a second</summary>
        public int Speed { get; set; }

        public int? Percents { get; set; }
    }
}
