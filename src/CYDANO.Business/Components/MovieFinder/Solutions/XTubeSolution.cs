/*
 * Finds a video's file address by reading four values passed to so_s.addVariable calls in the page
 * script. It then posts user, clip and video IDs to a lookup endpoint. The filename returned by
 * that endpoint is appended to the page's swfURL value. Name and description are always "unknown",
 * and any failure yields null.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using CYDANO.Shared.Data.MovieFinder;

namespace CYDANO.Business.Components.MovieFinder.Solutions
{
    public class XTubeSolution
    {
        public Movie GetMovie(string url, string pageContent)
        {
            try
            {
                // Each pattern expects the exact form so_s.addVariable("name", "value"); with one
                // whitespace character after the comma. A missing value comes back as an empty
                // string.
                var userID = new Regex(@"so_s\.addVariable\(""user_id"",\s""(\S+?)""\);").Match(pageContent).
                    Groups[1].Value;
                var clipID = new Regex(@"so_s\.addVariable\(""clip_id"",\s""(\S+?)""\);").Match(pageContent).Groups[1].
                    Value;
                var videoID = new Regex(@"so_s\.addVariable\(""video_id"",\s""(\S+?)""\);").Match(pageContent).Groups[1].
                    Value;
                var swfURL = new Regex(@"so_s\.addVariable\(""swfURL"",\s""(\S+?)""\);").Match(pageContent).Groups[1].
                    Value;

                return GenerateMovie(userID, clipID, videoID, swfURL);
            }
            catch (Exception)
            {
            }

            return null;
        }

        public Movie GenerateMovie(string userID, string clipID, string videoID, string swfURL)
        {
            // All four values are required: the three IDs for the lookup request and swfURL as the
            // address prefix.
            if (string.IsNullOrEmpty(userID) || string.IsNullOrEmpty(clipID) || string.IsNullOrEmpty(videoID) ||
                string.IsNullOrEmpty(swfURL))
            {
                return null;
            }

            try
            {
                var movie = new Movie();
                var request = (HttpWebRequest) WebRequest.Create("http://video2.xtube.com/find_video.php");

                request.ContentType = "application/x-www-form-urlencoded";
                request.Method = "POST";
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                var streamWriter = new StreamWriter(request.GetRequestStream());

                // The form body carries only the three IDs. swfURL is used solely to build the
                // final address.
                streamWriter.Write(string.Format("user_id={0}&clip_id={1}&video_id={2}", userID, clipID, videoID));
                streamWriter.Close();

                var streamReader = new StreamReader(request.GetResponse().GetResponseStream());
                var buffer = streamReader.ReadToEnd();
                // The response is treated as a query-style string, and filename is read up to the
                // next '&' or the end. For "status=1&filename=abc.flv" this gives "abc.flv".
                var fileName = new Regex("filename=(.+?)(?:&|$)").Match(buffer).Groups[1].Value;

                if (string.IsNullOrEmpty(fileName))
                {
                    return null;
                }

                // The two parts are joined directly, so any separator between them must already be
                // present in swfURL or fileName.
                movie.MovieUrl = swfURL + fileName;
                movie.Name = "unknown";
                movie.Description = "unknown";

                return movie;
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
