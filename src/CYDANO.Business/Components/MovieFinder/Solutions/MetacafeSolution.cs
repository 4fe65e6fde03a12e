/*
 * Finds every flashvars param on the page whose value contains an encoded mediaURL entry, and
 * decodes each. GenerateMovie then builds a Movie from them, and the first candidate that yields
 * one is kept. GenerateMovie reads title, description and mediaData through GetFlashVar, pulls
 * mediaURL and key out of mediaData, and joins them as a __gda__ query. GetMovie never returns
 * null; with no usable candidate it returns a Movie with an unset URL and "Unknown" for name and
 * description.
 */
#region

using System.Collections.Generic;
using System.Text.RegularExpressions;
using CYDANO.Business.Helpers;
using CYDANO.Shared.Data.MovieFinder;

#endregion

namespace CYDANO.Business.Components.MovieFinder.Solutions
    {
    /// <summary>
    ///   http://www.metacafe.com/
    /// </summary>
    public class MetacafeSolution
        {
        #region Methods

        public Movie GetMovie(string url, string pageContent)
            {
            var movie = new Movie();

            // The value must contain a percent-encoded mediaURL":" sequence, which picks out the
            // right param when there are several.
            var regex = new Regex("<param.+?name=\"flashvars\".*?value=\"(.*?mediaURL%22%3A%22.*?)\"", RegexOptions.IgnoreCase);
            Match match;
            match = regex.Match(pageContent);

            var matches = new List<string>();

            while (match.Success)
                {
                if(!string.IsNullOrEmpty(match.Groups[1].Value))
                    matches.Add(System.Uri.UnescapeDataString(match.Groups[1].Value)); 

                match = match.NextMatch();
                }

            foreach (var m in matches)
                {
                var candidate = GenerateMovie(m);
                if (candidate == null)
                    continue;

                // A non-null candidate always carries a non-empty URL, because GenerateMovie
                // returns null otherwise. The first non-null candidate therefore ends the loop.
                movie = candidate;
                if(!string.IsNullOrEmpty(movie.MovieUrl))
                    break;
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

        public Movie GenerateMovie(string flashVars)
            {
            var movie = new Movie();
            movie.Name = GetFlashVar(flashVars, "title", true, true);
            movie.Description = GetFlashVar(flashVars, "description", true, true);

            string mediaData = GetFlashVar(flashVars, "mediaData", true, true);
            if(string.IsNullOrEmpty(mediaData))
                return null;

            var regex = new Regex("\"mediaURL\":\"(.+?)\"");
            Match match = regex.Match(mediaData);
            if(!match.Success)
                return null;

            string videoUrl = match.Groups[1].Value;
            if(string.IsNullOrEmpty(videoUrl))
                return null;
            // Escaped slashes "\/" in the captured text become plain "/".
            videoUrl = videoUrl.Replace(@"\/", "/");

            regex = new Regex("\"key\":\"(.+?)\"");
            match = regex.Match(mediaData);
            if(!match.Success)
                return null;
            string key = match.Groups[1].Value;
            if(string.IsNullOrEmpty(key))
                return null;

            movie.MovieUrl = videoUrl + "?__gda__=" + key;
            return movie;
            }

        public string GetFlashVar(string flashVars, string varName, bool allowNull, bool unescape)
            {
            var regex = new Regex("(?:&|^)" + varName + @"=(.+?)(?:&|$)");
            Match match = regex.Match(flashVars);
            if(!match.Success)
                {
                if(!allowNull)
                    return string.Empty;
                return null;
                }

            string value = match.Groups[1].Value;
            if(null == value)
                {
                if(!allowNull)
                    return string.Empty;
                return null;
                }

            string newValue;
            // Any exception thrown while unescaping falls back to the raw value.
            try
                {
                newValue = unescape ? System.Uri.UnescapeDataString(value) : value;
                }
            catch (System.Exception)
                {
                newValue = value;
                }
            return newValue;
            }

        #endregion
        }
    }
