/*
 * Reads a direct video link from the page's flashvars addParam call. The hashlink value is
 * percent-decoded into the URL. The h1 videoTitle heading becomes the name, or "Unknown" when
 * absent, and is reused as the description. Returns null when the call or a non-empty hashlink is
 * missing.
 */
#region

using System.Text.RegularExpressions;
using CYDANO.Shared.Data.MovieFinder;

#endregion

namespace CYDANO.Business.Components.MovieFinder.Solutions
    {
    /// <summary>
    ///   http://www.redtube.com/
    /// </summary>
    public class RedTubeSolution
        {
        #region Methods

        public Movie GetMovie(string url, string pageContent)
            {
            var regex = new Regex("so\\.addParam\\(\\\"flashvars\\\",\\\"(.+?)\\\"\\)");
            Match match = regex.Match(pageContent);

            if (!match.Success)
                return null;

            string movieData = match.Groups[1].Value;

            // The value ends at the next & or at the end, so "a=1&hashlink=x%2Fy&b=2" gives
            // "x%2Fy", which decodes to "x/y".
            regex = new Regex("hashlink=(.*?)(?:\\&.*?|$)");
            match = regex.Match(movieData);
            if (!match.Success)
                return null;

            string movieUrl = match.Groups[1].Value;
            if (string.IsNullOrEmpty(movieUrl))
                return null;

            movieUrl = System.Uri.UnescapeDataString(movieUrl);

            regex = new Regex("<h1 class=\"videoTitle\">(.*?)</h1>");
            match = regex.Match(pageContent);

            string name = match.Groups[1].Value;

            var movie = new Movie();
            movie.MovieUrl = movieUrl;
            movie.Name = string.IsNullOrEmpty(name) ? "Unknown" : name;
            movie.Description = movie.Name;

            return movie;
            }

        #endregion
        }
    }
