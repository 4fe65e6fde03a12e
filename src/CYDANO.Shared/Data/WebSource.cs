/*
 * An immutable description of a web source: the url to fetch, the file to write, and the result of
 * an earlier download of it.
 */
using CYDANO.Shared.Data.Downloader;

namespace CYDANO.Shared.Data
{
    public class WebSource
    {
        private readonly string url;
        private readonly string targetFilename;
        /// <summary>
        /// Holds the DownloadingResult of a previous attempt. Its section state and content length
        /// are carried along with the source so that a later download of the same url can use them.
        /// </summary>
        private readonly DownloadingResult lastDownloadingResult;

        public WebSource(string url, string targetFilename, DownloadingResult lastDownloadingResult)
        {
            this.url = url;
            this.targetFilename = targetFilename;
            this.lastDownloadingResult = lastDownloadingResult;
        }

        public string Url
        {
            get { return url; }
        }

        public string TargetFilename
        {
            get { return targetFilename; }
        }

        public DownloadingResult LastDownloadingResult
        {
            get { return lastDownloadingResult; }
        }
    }
}
