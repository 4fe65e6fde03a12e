/*
 * Finds the video's XML info address in the page script, downloads that document and collects
 * every location entry. It returns the last entry that is not on the ads host. The title and
 * description come from the page's meta description. Unlike the other GetMovie methods here, there
 * is no try/catch, so network or request errors in GetVideoInfo propagate to the caller. Missing
 * data returns null.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using CYDANO.Business.Helpers;
using CYDANO.Shared.Data.MovieFinder;

namespace CYDANO.Business.Components.MovieFinder.Solutions
{
    public class YouPornSolution
    {
        public Movie GetMovie(string url, string pageContent)
        {
            var xmlUrl =
                RegexHelper.GetRegExResult(@"so\.addVariable\('file',\s+?encodeURIComponent\('(\S+?)'\)\);", pageContent, true);

            if (string.IsNullOrEmpty(xmlUrl))
            {
                // The fallback pattern covers pages that assign the address to a file_url
                // variable, in single or double quotes.
                xmlUrl = RegexHelper.GetRegExResult(@"var\s+?file_url\s*?=\s*?(?:'|"")(\S+?)(?:'|"")", pageContent, true);

                if (string.IsNullOrEmpty(xmlUrl))
                {
                    return null;
                }
            }

            var xmlInfo = GetVideoInfo(xmlUrl);

            if (string.IsNullOrEmpty(xmlInfo))
            {
                return null;
            }

            var allLocations = new List<string>();
            var regex = new Regex(@"<location>(.+?)</location>");

            // Every location element is gathered, including ad entries, before filtering.
            for (var match = regex.Match(xmlInfo); match.Success; match = match.NextMatch())
            {
                allLocations.Add(match.Groups[1].Value);
            }

            if (allLocations.Count == 0)
            {
                return null;
            }

            string videoUrl = null;

            // The loop does not stop at the first hit, so the last non-ad location wins. For [ad,
            // A, B] the result is B.
            foreach (string location in allLocations)
            {
                if (!location.Contains("ads.youporn.com"))
                {
                    videoUrl = location;
                }
            }

            if (string.IsNullOrEmpty(videoUrl))
            {
                return null;
            }

            var description = RegexHelper.GetRegExResult(
                @"<meta\s+?name\s*?=\s*?""description""\s+?content\s*?=\s*?""(.+?)""\s*?/>", pageContent, true);

            var movie = new Movie();
            // Location text is still XML-escaped, so "&amp;" is turned back into "&" to get a
            // usable query string.
            movie.MovieUrl = videoUrl.Replace("&amp;", "&");

            if (string.IsNullOrEmpty(description))
            {
                movie.Name = "Unknown";
                movie.Description = "Unknown";
            }
            else
            {
                // Only these three entities are decoded. Any other entity stays in the text as it
                // is.
                description = description.Replace("&eacute;", "e").Replace("&#39;", "'").Replace("&quot;", "\"");

                if (description.Contains("Watch Free Porn"))
                {
                    // The title is the text before the marker phrase, and the full description is
                    // kept. For "My clip. Watch Free Porn ..." the name becomes "My clip." and
                    // then "My clip" once the trailing ". " is cut.
                    movie.Name = description.Substring(0, description.IndexOf("Watch Free Porn"));

                    if (movie.Name.EndsWith(". "))
                    {
                        movie.Name = movie.Name.Substring(0, movie.Name.Length - 2);
                    }

                    movie.Description = description;
                }
                else
                {
                    movie.Name = description;
                    movie.Description = description;
                }
            }

            return movie;
        }

        /// <summary>
        /// Returns the response body as text, or null when it is empty. Request and read errors are
        /// not caught.
        /// </summary>
        private string GetVideoInfo(string url)
        {
            var request = (HttpWebRequest) WebRequest.Create(url);
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            string infoBuffer;
            using (var streamReader = new StreamReader(request.GetResponse().GetResponseStream()))
            {
                infoBuffer = streamReader.ReadToEnd();
            }

            if (string.IsNullOrEmpty(infoBuffer))
            {
                return null;
            }

            return infoBuffer;
        }
    }
}
