namespace CYDANO.Shared.Data.Downloader
{
    /// <summary>
    /// A part of a file downloaded by one section downloader, from Start on
    /// </summary>
    public class DownloadSection
    {
        private readonly int id;
        private readonly long start;

        public DownloadSection(int id, long start, long bytesDownloaded, bool active)
        {
            this.id = id;
            this.start = start;
            BytesDownloaded = bytesDownloaded;
            Active = active;
        }

        public int Id
        {
            get { return id; }
        }

        public long Start
        {
            get { return start; }
        }

        public long BytesDownloaded { get; set; }

        public bool Active { get; set; }
    }
}
