/*
 * Pulls a playable video address, title and description out of a fetched video page by trying
 * three extraction strategies in turn. GetMovie first reads quoted object-style values, then
 * assignments to a flashvars object, and only then a file parameter inside a flashvars attribute.
 * Whenever a view key plus cache token, or a playlist path, is found, it hands them to
 * GenerateMovie, which makes a second HTTP request for an XML document and reads the media address
 * from it. GenerateMovie turns any failure into null.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using CYDANO.Business.Helpers;
using CYDANO.Shared.Data.MovieFinder;

namespace CYDANO.Business.Components.MovieFinder.Solutions
{
    public class TangleSolution
    {
        public Movie GetMovie(string url, string pageContent)
        {
            try
            {
                // A regex that finds nothing yields an empty Groups[1].Value rather than throwing,
                // so absence is detected by the emptiness checks below.
                var viewkey = new Regex("viewkey:\\\"(\\S+?)\\\"").Match(pageContent).Groups[1].Value;
                var cacheToken = new Regex("cacheToken:\\\"(\\S+?)\\\"").Match(pageContent).Groups[1].Value;
                var playlistPath = new Regex("playlistPath:\\\"(\\S+?)\\\"").Match(pageContent).Groups[1].Value;

                // A usable result needs either both the view key and the cache token, or a
                // playlist path. When neither is present, the throw moves control to the
                // flashvars-assignment attempt.
                if (string.IsNullOrEmpty(viewkey) || string.IsNullOrEmpty(cacheToken))
                {
                    if (string.IsNullOrEmpty(playlistPath))
                    {
                        throw new Exception();
                    }
                }

                // GenerateMovie reports failure by returning null, not by throwing, so a null here
                // is returned directly and the fallback attempts below do not run.
                return GenerateMovie(viewkey, cacheToken, playlistPath);
            }
            catch (Exception)
            {
                try
                {
                    // The second attempt matches JavaScript assignments such as flashvars.viewkey
                    // = 'abc'; the value may be in single or double quotes.
                    var viewkey = new Regex("flashvars\\.viewkey\\s*?=\\s*?(?:\"|')(\\S+?)(?:\"|');").Match(pageContent).Groups[1].Value;
                    var cacheToken = new Regex("flashvars\\.cacheToken\\s*?=\\s*?(?:\"|')(\\S+?)(?:\"|');").Match(pageContent).Groups[1].Value;
                    var playlistPath = new Regex("flashvars\\.playlistPath\\s*?=\\s*?(?:\"|')(\\S+?)(?:\"|');").Match(pageContent).Groups[1].Value;

                    if (string.IsNullOrEmpty(viewkey) || string.IsNullOrEmpty(cacheToken))
                    {
                        if (string.IsNullOrEmpty(playlistPath))
                        {
                            throw new Exception();
                        }
                    }

                    return GenerateMovie(viewkey, cacheToken, playlistPath);
                }
                catch (Exception)
                {
                    // The last resort takes the file parameter from a flashvars attribute,
                    // stopping at the closing quote or at the next '&'. For
                    // flashvars="a=1&file=X&b=2" it captures X.
                    var movieUrl = new Regex("flashvars=\\\".*?file=(.+?)(?:$|&.*?)\\\"").Match(pageContent).Groups[1].Value;

                    if (string.IsNullOrEmpty(movieUrl))
                    {
                        return null;
                    }

                    var movie = new Movie();
                    movie.MovieUrl = movieUrl;

                    try
                    {
                        // The title is the text before either known suffix. A title without those
                        // suffixes leaves Name empty, which the check below replaces.
                        movie.Name = new Regex("<title>(.+?)(?: - posted by| - tangle.com).*?</title>")
                            .Match(pageContent).Groups[1].Value;
                    }
                    catch (Exception)
                    {
                    }

                    if (string.IsNullOrEmpty(movie.Name))
                    {
                        movie.Name = "Unknown";
                    }

                    try
                    {
                        movie.Description = new Regex("<meta name=\"description\" content=\"(.+?)\"")
                            .Match(pageContent).Groups[1].Value;
                    }
                    catch (Exception)
                    {
                    }

                    if (string.IsNullOrEmpty(movie.Description))
                    {
                        // With no meta description, the title doubles as the description.
                        movie.Description = movie.Name;
                    }

                    return movie;
                }
            }
        }

        public Movie GenerateMovie(string viewkey, string cacheToken, string playlistPath)
        {
            // Applies the same acceptance rule as GetMovie, so the method can also be called
            // directly with values from elsewhere.
            if (string.IsNullOrEmpty(viewkey) || string.IsNullOrEmpty(cacheToken))
            {
                if (string.IsNullOrEmpty(playlistPath))
                {
                    return null;
                }
            }

            try
            {
                var movie = new Movie();

                // A non-empty playlist path takes priority, even when a view key and cache token
                // are also present.
                if (!string.IsNullOrEmpty(playlistPath))
                {
                    var playlistDocument = new XmlDocument();
                    var playlistRequest = (HttpWebRequest) WebRequest.Create(playlistPath);
                    playlistRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

                    playlistDocument.Load(playlistRequest.GetResponse().GetResponseStream());

                    // GetElementsByTagName searches the whole document, so the first element of
                    // each name in document order is used, wherever it sits.
                    var fileLocationNodes = playlistDocument.GetElementsByTagName("filelocation");
                    var titleNodes = playlistDocument.GetElementsByTagName("title");
                    var descriptionNodes = playlistDocument.GetElementsByTagName("description");

                    // Without a file location there is no address to return. A missing title or
                    // description only leaves that property unset.
                    if (fileLocationNodes.Count == 0)
                    {
                        return null;
                    }

                    movie.MovieUrl = fileLocationNodes[0].InnerText;

                    if (titleNodes.Count != 0)
                    {
                        movie.Name = titleNodes[0].InnerText;
                    }

                    if (descriptionNodes.Count != 0)
                    {
                        movie.Description = descriptionNodes[0].InnerText;
                    }
                }
                else
                {
                    var xmlDocument = new XmlDocument();
                    // The view key and cache token go into the query string as they are, without
                    // further encoding.
                    var request = (HttpWebRequest) WebRequest.Create(string.Format(
                        "http://xml.tangle.com/xml/xml_v4.php?vkey={0}&cc={1}", viewkey, cacheToken));

                    request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

                    xmlDocument.Load(request.GetResponse().GetResponseStream());

                    // The flv child of the first video element holds a path, which is appended to
                    // the fixed video host. A missing element causes an exception, which the catch
                    // below turns into null.
                    movie.MovieUrl = "http://video.tangle.com/" +
                                     xmlDocument.GetElementsByTagName("video")[0]["flv"].InnerText;
                    movie.Name = xmlDocument.GetElementsByTagName("video")[0]["title"].InnerText;

                    movie.Name = HtmlCleaningHelper.CleanString(movie.Name);
                    movie.Description = "unknown";
                }


                return movie;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
