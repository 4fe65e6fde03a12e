/*
 * Takes the first video= value from the page and requests a player data handler with it and the
 * page URL; the handler returns XML. Ampersands inside title elements not starting with CDATA are
 * escaped before parsing. The first sf:mediapath, media:title and media:description then give the
 * URL, name and description. Any failure returns null.
 */
using System;
using System.IO; 
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using CYDANO.Business.Helpers;
using CYDANO.Shared.Data.MovieFinder;

namespace CYDANO.Business.Components.MovieFinder.Solutions
    {
    /// <summary>
    /// http://www.streetfire.net/
    /// </summary>
    public class StreetFireSolution
        {
        public Movie GetMovie(string url, string pageContent)
            {
            try
                {
                // Get the video value from the page
                var regex = new Regex("video=(.+?)&");
                // The value runs to the next '&'. A value with no '&' after it is not found, which
                // leaves an empty string and a null result.
                string video = regex.Match(pageContent).Groups[1].Value;

                return GenerateMovie(video, url);
                }
            catch (Exception)
                {
                return null;
                }
            }

        public Movie GenerateMovie(string video, string url)
            {
            if (string.IsNullOrEmpty(video))
                return null;

            try
                {
                var movie = new Movie();

                // Generate the dynamic URL
                string dynUrl = "http://videos.streetfire.net/handlers/SFAsysPlayer_GetData.ashx?playerinfo={%20id:%27null%27,%20mode:%27stdvideo_from_id%27,%20note:%27true%27,%20pno:%27-1%27,%20cfg:%274482%27,%20playlistid:%27-1%27,%20video:%27" + video + "%27,%20album:%27null%27,%20photo:%27null%27,%20overlay:%27null%27,%20conurl:%27" + 
                    Uri.EscapeDataString(url) + "%27,%20condomain:%27" + Uri.EscapeDataString(url) + "%27,%20watchedlist:%27%27%20}";

                // The URL responds with XML, load it into the doc
                var doc = new XmlDocument();

                // The page URL is percent-escaped and sent as both conurl and condomain, while
                // video is inserted as it is between %27 quotes.
                var webRequest = (HttpWebRequest) WebRequest.Create(dynUrl);
                webRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate; 

                // Found a bug with unescaped ampersands in some of the inner content, using this to fix it
                var reader = new StreamReader(webRequest.GetResponse().GetResponseStream());
                string content = reader.ReadToEnd();
                reader.Close();

                // Only titles that contain '&' and do not start with a CDATA section are changed;
                // every '&' in them becomes "&amp;", so "A & B" becomes "A &amp; B".
                content = Regex.Replace(content, "<title>(?!<\\!\\[CDATA).*?&.*?</title>", m => m.Value.Replace("&", "&amp;"));

                doc.LoadXml(content);

                movie.MovieUrl = doc.GetElementsByTagName("sf:mediapath")[0].InnerText;
                // Replaces every occurrence of the text anywhere in the URL, not just in the host.
                movie.MovieUrl = movie.MovieUrl.Replace("streetfire.net", "sfstatic.com");

                movie.Name = doc.GetElementsByTagName("media:title")[0].InnerText;
                movie.Name = HtmlCleaningHelper.CleanString(movie.Name);

                movie.Description = doc.GetElementsByTagName("media:description")[0].InnerText;
                movie.Description = HtmlCleaningHelper.CleanString(movie.Description);

                return movie;
                }
            catch (Exception)
                {
                return null;
                }
            }
        }
    }
