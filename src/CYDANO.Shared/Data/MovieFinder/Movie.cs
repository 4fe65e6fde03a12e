using CYDANO.Shared.Data.Downloader;
using CYDANO.Shared.Data.MovieFinder.Enums;

namespace CYDANO.Shared.Data.MovieFinder
{
    /// <summary>
    /// The movie found behind a video page
    /// </summary>
    public class Movie
    {
        public string MovieUrl { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public MovieQuality Quality { get; set; }

        public MovieFinderSolutionId SolutionId { get; set; }

        /// <summary>What the server tells of MovieUrl, when it was probed</summary>
        public WebResponseData MovieUrlProbe { get; set; }
    }
}
