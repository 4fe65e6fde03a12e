using CYDANO.Shared.Data.Downloader;
using CYDANO.Shared.Data.MovieFinder.Enums;

namespace CYDANO.Shared.Data.Gui
{
    /// <summary>
    /// An item of the list of sources: a local file, or a video page on the web
    /// </summary>
    public class MainGridViewItem
    {
        public enum MediaSource
        {
            Local,
            Web
        }

        public int TaskId { get; set; }

        public MediaSource Source { get; set; }

        public string FileName { get; set; }

        public string ShortName { get; set; }

        public string Url { get; set; }

        /// <summary>The item's own settings; null for the common ones</summary>
        public ConvertationSettings CustomSettings { get; set; }

        public WebResponseData MovieUrlProbe { get; set; }

        public MovieFinderSolutionId SolutionId { get; set; }
    }
}
