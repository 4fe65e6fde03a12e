/*
 * Turns a video page into a Movie. The first run of five or more digits in the URL is taken as the
 * video id, and an RSS feed is loaded for it. GenerateMovie picks the feed host by whether the
 * page mentions the vids services base, and prefers the media:content url over the myspace:RTMPE
 * url. The first item's title serves as both name and description. Any failure while fetching or
 * parsing returns null.
 */
#region

using System;
using System.IO; 
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using CYDANO.Business.Helpers;
using CYDANO.Shared.Data.MovieFinder;

#endregion

namespace CYDANO.Business.Components.MovieFinder.Solutions
    {
    /// <summary>
    ///   http://www.MySpace.com/
    /// </summary>
    public class MySpaceSolution
        {
        #region Methods

        public Movie GetMovie(string url, string pageContent)
            {
            // ".../videoid=12345678&x" gives "12345678". A URL with only shorter numbers yields an
            // empty Value and null.
            var regex = new Regex("\\d{5,}");

            Match match = regex.Match(url);

            string id = match.Value;
            if (string.IsNullOrEmpty(id))
                {
                return null;
                }

            return GenerateMovie(id, pageContent);
            }

        public Movie GenerateMovie(string id, string pageContent)
            {
            if (string.IsNullOrEmpty(id))
                {
                return null;
                }

            try
                {
                var movie = new Movie();

                var doc = new XmlDocument();

                // Are we dealing with vids.myspace or mediaservices.myspace?, load respective
                // rss through different mechanisms
                string rssBase = new Regex("http://vids.myspace.com/services/", RegexOptions.IgnoreCase).IsMatch(pageContent)
                                     ? "http://vids.myspace.com/services/"
                                     : "http://mediaservices.myspace.com/services/";

                var web = (HttpWebRequest) WebRequest.Create(rssBase + "rss.ashx?cb=&type=video&videoID=" + id);
                web.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

                // The response stream is loaded directly, and the prefixed tag names below are
                // matched as qualified names.
                doc.Load(web.GetResponse().GetResponseStream()); 

                XmlNode mediaContentNode = doc.GetElementsByTagName("media:content")[0];
                XmlNode rtmpeNode = doc.GetElementsByTagName("myspace:RTMPE")[0];

                XmlAttribute mediaContentUrlAttribute = mediaContentNode?.Attributes["url"];
                XmlAttribute rtmpeUrlAttribute = rtmpeNode?.Attributes["url"];

                var mediaContentUrl = mediaContentUrlAttribute?.Value;
                var rtmpeUrl = rtmpeUrlAttribute?.Value;

                if (string.IsNullOrEmpty(mediaContentUrl) && string.IsNullOrEmpty(rtmpeUrl))
                    return null;

                // The RTMPE url is used only when media:content has none; when both exist,
                // media:content wins.
                if (string.IsNullOrEmpty(mediaContentUrl) && !string.IsNullOrEmpty(rtmpeUrl))
                    {
                    movie.MovieUrl = rtmpeUrl;
                    }
                else
                    {
                    movie.MovieUrl = mediaContentUrl;
                    }

                // A missing item or title gives an empty name instead of throwing.
                movie.Name = doc.GetElementsByTagName("item")[0]?["title"]?.InnerText ?? string.Empty;
                movie.Name = HtmlCleaningHelper.CleanString(movie.Name);
                movie.Description = movie.Name;

                return movie;
                }
            catch (Exception)
                {
                return null;
                }
            }

        #endregion
        }
    }
