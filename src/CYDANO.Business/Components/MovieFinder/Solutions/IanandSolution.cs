/*
 * Reads a Movie straight from page HTML: a file=...flv reference gives the URL, the <title> gives
 * the name, and the lblmessage span gives the description. GetMovie wraps GenerateMovie, returns
 * null when no URL was found, and fills an empty name or description with "Unknown". When there is
 * no flv reference but an embedded YouTube player is present, GenerateMovie throws
 * NotSupportedException, which GetMovie lets propagate. GetFlashVar separately pulls one named
 * value out of an &-separated variable string.
 */
#region

using System.Text.RegularExpressions;
using CYDANO.Shared.Data.MovieFinder;

#endregion

namespace CYDANO.Business.Components.MovieFinder.Solutions
    {
    public class IanandSolution
        {
        #region Methods

        public Movie GetMovie(string url, string pageContent, bool hdIfPossible)
            {
            // A failed match leaves Groups[1].Value empty, not null, so the empty check catches a
            // page with no flv reference.
            var movie = GenerateMovie(pageContent, hdIfPossible);

            if (movie == null || string.IsNullOrEmpty(movie.MovieUrl))
                {
                return null;
                }

            if (string.IsNullOrEmpty(movie.Name))
                {
                movie.Name = "Unknown";
                }

            if (string.IsNullOrEmpty(movie.Description))
                {
                movie.Description = "Unknown";
                }

            return movie;
            }

        public Movie GenerateMovie(string pageContent, bool hdIfPossible)
            {
            var movie = new Movie();

            // Matches lazily up to the first ".flv", ignoring case, so "file=/v/a.FLV&x" gives
            // "/v/a.FLV".
            var regex = new Regex("file=(.*?\\.flv)", RegexOptions.IgnoreCase);
            Match match = regex.Match(pageContent);
            movie.MovieUrl = match.Groups[1].Value;

            if (string.IsNullOrEmpty(movie.MovieUrl))
                {
                // This is consulted only to detect a YouTube embed. Any other movie param leaves
                // MovieUrl empty, and the method carries on to read the title.
                regex = new Regex("<param\\s+name=\"movie\"\\s+value=\"(.+?)\"", RegexOptions.Singleline);
                match = regex.Match(pageContent);
                string youTubeUrl = match.Groups[1].Value;
                string watchUrl;

                if (!string.IsNullOrEmpty(youTubeUrl))
                    {
                    regex = new Regex("^(http://.+?youtube.com/)v/(.+)");
                    match = regex.Match(youTubeUrl);
                    if (match.Success)
                        {
                        watchUrl = match.Groups[1].Value + @"watch?v=" + match.Groups[2].Value;

                        throw new System.NotSupportedException("YouTube videos are not supported: " + watchUrl);
                        }
                    }
                }

            // Singleline lets the title span several lines, and the \s* parts trim the whitespace
            // around it.
            regex = new Regex("<title>\\s*(.+?)\\s*?</title>", RegexOptions.Singleline);
            match = regex.Match(pageContent);
            movie.Name = match.Groups[1].Value;

            regex = new Regex("<span id=\"lblmessage\">\\s*?(.+?)\\s*?</span>", RegexOptions.Singleline);
            match = regex.Match(pageContent);
            movie.Description = match.Groups[1].Value;

            return movie;
            }

        public string GetFlashVar(string flashVars, string varName, bool allowNull, bool unescape)
            {
            // varName goes into the pattern as it is, so regex metacharacters in it change what
            // matches. The value runs lazily to the next & or the end, so "a=1&b=2" with "b" gives
            // "2".
            var regex = new Regex("(?:&|^)" + varName + @"=(.+?)(?:&|$)");
            Match match = regex.Match(flashVars);
            if (match.Success)
                {
                string value = match.Groups[1].Value;
                if (value == null)
                    {
                    if (!allowNull)
                        return string.Empty;
                    return null;
                    }


                if (unescape)
                    return System.Uri.UnescapeDataString(value);

                return value;
                }

            // allowNull chooses between null and an empty string when the name is not present.
            if (!allowNull)
                return string.Empty;
            return null;
            }

        #endregion
        }
    }
