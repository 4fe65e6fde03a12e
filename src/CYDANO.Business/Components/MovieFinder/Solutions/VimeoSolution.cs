/*
 * Resolves a page address into a signed playback address. It first extracts the numeric clip ID
 * from the page URL, then fetches a per-clip XML settings document. From that document it reads
 * the request signature, its expiry, the caption and the HD flag, and builds the play URL from
 * them. Any failure while fetching or reading the XML returns null.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using CYDANO.Shared.Data.MovieFinder;

namespace CYDANO.Business.Components.MovieFinder.Solutions
{
    public class VimeoSolution
    {
        public Movie GetMovie(string url, string pageContent, bool hdIfPossible)
        {
            // Only plain-http addresses of the form host/number, optionally followed by a path,
            // are accepted; anything else returns null before any network call.
            var videoPageUrlRegex = new Regex(@"^http://(?:www.)?vimeo.com/(\d+)(?:/.*?)?$");
            var videoPageUrlRegexMatch = videoPageUrlRegex.Match(url);

            if (!videoPageUrlRegexMatch.Success)
            {
                return null;
            }

            var videoID = videoPageUrlRegexMatch.Groups[1].Value;
            string signature, timestamp, name;
            bool isHD;

            var xmlDocument = new XmlDocument(); // vimeo xml settings data, contains request signature, timestamp, title, and some other stuff less important

            try
            {
                var request =
                    (HttpWebRequest) WebRequest.Create(string.Format("http://vimeo.com/moogaloop/load/clip:{0}/local/",
                                                                     videoID));

                var rnd = new Random();

                // One of two fixed browser user-agent strings is picked at random for each call,
                // since rnd.Next(0, 2) returns 0 or 1.
                request.UserAgent = rnd.Next(0, 2) == 0
                                        ? "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; GTB6.6; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; InfoPath.2; .NET4.0C; .NET4.0E; FDM)"
                                        : "Mozilla/5.0 (Windows; U; Windows NT 6.1; ru; rv:1.9.2.11) Gecko/20101012 Firefox/3.6.11;";
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";

                var webResponse = (HttpWebResponse) request.GetResponse();
                var responseReader = new StreamReader(webResponse.GetResponseStream());

                // The whole response is read and both reader and response are closed before the
                // XML is parsed, so the connection is released even if an element lookup then
                // fails.
                xmlDocument.LoadXml(responseReader.ReadToEnd());
                responseReader.Close();
                webResponse.Close();

                // Each lookup takes the first matching element's text child. If an element is
                // missing or empty, indexing or .Value throws and the method returns null.
                signature = xmlDocument.GetElementsByTagName("request_signature")[0].FirstChild.Value;
                timestamp = xmlDocument.GetElementsByTagName("request_signature_expires")[0].FirstChild.Value;
                name = xmlDocument.GetElementsByTagName("caption")[0].FirstChild.Value;
                isHD = xmlDocument.GetElementsByTagName("isHD")[0].FirstChild.Value == "1";
            }
            catch (Exception)
            {
                return null;
            }

            var movie = new Movie();
            // The signature and expiry timestamp from the settings XML go into the path. The
            // quality is "hd" only when the caller asked for it and the clip reports isHD as "1".
            // Otherwise it is "sd".
            movie.MovieUrl = string.Format(
                "http://vimeo.com/moogaloop/play/clip:{0}/{1}/{2}/?q={3}&type=local&embed_location=", videoID, signature,
                timestamp,
                hdIfPossible && isHD ? "hd" : "sd");

            movie.Name = !string.IsNullOrEmpty(name) ? name : "Unknown";
            movie.Description = movie.Name;

            return !string.IsNullOrEmpty(movie.MovieUrl) ? movie : null;
        }
    }
}
