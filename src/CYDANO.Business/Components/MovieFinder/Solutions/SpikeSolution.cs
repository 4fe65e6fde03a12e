/*
 * Collects distinct ifilmId numbers from the page, uses the first, and makes two XML requests for
 * it. The mediagen document's first video/item/rendition/src gives the URL, and the config
 * document's embed title gives the name. If the config title is missing, the page's meta title is
 * used, and "unknown" otherwise; the description is always "unknown". Any failure outside the
 * title lookups returns null.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using CYDANO.Shared.Data.MovieFinder;

#endregion

namespace CYDANO.Business.Components.MovieFinder.Solutions
    {
    /// <summary>
    ///   http://www.spike.com/
    /// </summary>
    public class SpikeSolution
        {
        #region Methods

        public Movie GetMovie(string url, string pageContent)
            {
            try
                {
                var regex = new Regex("ifilmId=(\\d+)");
                Match match;

                var ifilmIds = new List<string>();

                // Duplicates are skipped, but only the first id is ever used, so the order of
                // appearance decides.
                for (match = regex.Match(pageContent); match.Success; match = match.NextMatch())
                    {
                    if (!ifilmIds.Contains(match.Groups[1].Value))
                        ifilmIds.Add(match.Groups[1].Value);
                    }

                if (ifilmIds.Count == 0)
                    return null;

                string id = ifilmIds[0];

                return GenerateMovie(id, pageContent);
                }
            catch (Exception)
                {
                return null;
                }
            }

        public Movie GenerateMovie(string id, string pageContent)
            {
            if (string.IsNullOrEmpty(id))
                return null;

            try
                {
                var movie = new Movie();

                var mediaGenDocument = new XmlDocument();
                var configDocument = new XmlDocument();

                var mediaGenRequest = (HttpWebRequest) WebRequest.Create(@"http://www.spike.com/ui/xml/mediaplayer/mediagen.groovy?videoId=" + id);
                mediaGenRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                mediaGenDocument.Load(mediaGenRequest.GetResponse().GetResponseStream());

                var configRequest = (HttpWebRequest) WebRequest.Create(@"http://www.spike.com/ui/xml/mediaplayer/config.groovy?ifilmId=" + id);
                configRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                configDocument.Load(configRequest.GetResponse().GetResponseStream());

                // The child indexers return null for a missing element, so a missing step throws
                // NullReferenceException and the outer catch returns null.
                movie.MovieUrl = mediaGenDocument.GetElementsByTagName("video")[0]["item"]["rendition"]["src"].InnerText;

                string title = null;
                try
                    {
                    // A failed lookup is swallowed, so a missing config path only falls through to
                    // the page meta tag.
                    title = configDocument.GetElementsByTagName("configuration")[0]["gui"]["share"]["embed"]["title"].InnerText;
                    }
                catch (Exception)
                    {
                    }

                if (string.IsNullOrEmpty(title))
                    {
                    try
                        {
                        // Only the numeric entities for the apostrophe and the double quote are
                        // replaced; any other entity stays as written.
                        title =
                            new Regex("<meta name=\"title\" content=\"(.+?)\" />").Match(pageContent).Groups[1].Value.Replace("&#039;", "'").
                                                                                  Replace("&#034;", "\"");
                        }
                    catch (Exception)
                        {
                        }
                    }

                movie.Name = string.IsNullOrEmpty(title) ? @"unknown" : title;
                movie.Description = "unknown";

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
