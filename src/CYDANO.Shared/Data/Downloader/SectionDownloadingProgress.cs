/*
 * A progress report of one section download. It carries the section id and the bytes that section
 * has fetched, beside the optional percents of the base report.
 */
using CYDANO.Shared.Data.Async;

namespace CYDANO.Shared.Data.Downloader
{
    public class SectionDownloadingProgress : AsyncProgress
    {
        private readonly int sectionId;
        /// <summary>
        /// These are the bytes of this section alone, not of the whole file.
        /// </summary>
        private readonly long bytesDownloaded;

        public SectionDownloadingProgress(int sectionId, long bytesDownloaded, int? percents) : base(percents)
        {
            this.sectionId = sectionId;
            this.bytesDownloaded = bytesDownloaded;
        }

        public int SectionId
        {
            get { return sectionId; }
        }

        public long BytesDownloaded
        {
            get { return bytesDownloaded; }
        }
    }
}
