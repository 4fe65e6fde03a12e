/*
 * Extracts the direct media address and title from a video page with regular expressions alone,
 * with no extra requests. The result is percent-decoded, and the page title doubles as the
 * description.
 */
using System;
using System.Text.RegularExpressions;
using CYDANO.Shared.Data.MovieFinder;

namespace CYDANO.Business.Components.MovieFinder.Solutions
{
    public class XVideosSolution
    {
        public Movie GetMovie(string url, string pageContent)
        {
            try
            {
                // Two alternatives: an HTML-escaped flv_url query parameter ending in .mp4 or
                // .flv, captured up to the next "&amp;", or a quoted http address in an
                // addVariable call that mentions flv_url.
                var movieUrlMatch = new Regex("flv_url=(http\\S+?\\.(?:mp4|flv).*?)&amp;|\\.addVariable\\(.flv_url.+?'(http\\S+?)'")
                    .Match(pageContent);
                // Only one alternative can match, so group 1 succeeds for the first form.
                // Otherwise group 2 is used, and it is empty when nothing matched at all.
                var movieUrl = movieUrlMatch.Groups[1].Success ? movieUrlMatch.Groups[1].Value : movieUrlMatch.Groups[2].Value;

                var name = new Regex("<title>(.+?) - XVIDEOS\\.COM</title>").Match(pageContent).Groups[1].Value;

                if (string.IsNullOrEmpty(movieUrl))
                {
                    return null;
                }

                var tempMovie = new Movie();

                tempMovie.MovieUrl = Uri.UnescapeDataString(movieUrl);

                if (!string.IsNullOrEmpty(name))
                {
                    tempMovie.Name = name;
                    tempMovie.Description = name;
                }
                else
                {
                    tempMovie.Name = "Unknown";
                    tempMovie.Description = "Unknown";
                }

                return tempMovie;
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
