/*
 * Turns a video page's HTML into a Movie with its URL, name and description filled in, or returns
 * null when no playable link is found. GetMovie first looks for a quoted "video" player variable.
 * If there is none, it falls back to an embedded srv/prt/id reference and fetches an XML document
 * whose first video element carries the link. Otherwise it splits the variable into candidate URLs
 * and keeps the one with the largest width. In both cases the name comes from the page's <title>,
 * between dashes.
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
    ///   http://www.dailymotion.com/
    /// </summary>
    public class DailyMotionSolution
        {
        #region Methods

        public Movie GetMovie(string url, string pageContent)
            {
            var movie = new Movie();

            // Captures the quoted value passed after the "video" argument. An empty result sends
            // the method down the embed fallback below.
            string flashVars = RegexHelper.GetRegExResult("addVariable\\(\\\"video\\\",.+?\\\"(.+?)\\\"", pageContent, true);

            if (string.IsNullOrEmpty(flashVars))
                {
                // Both groups must be non-empty. A page with prt= but no digits after id= ends in
                // null.
                var regex = new Regex("srv=pub.tvigle.ru&prt=(.+?)&id=(\\d+)");
                Match match = regex.Match(pageContent);

                if (!match.Success)
                    return null;

                string prtName = match.Groups[1].Value;
                string id = match.Groups[2].Value;

                if (string.IsNullOrEmpty(prtName) || string.IsNullOrEmpty(id))
                    return null;

                // Any network, XML or lookup failure in this block ends in null rather than a
                // partial Movie.
                try
                    {
                    // The two captured values form the query of the XML request, with mode fixed
                    // at 1.
                    var oWebRequest = (HttpWebRequest) WebRequest.Create(string.Format("http://pub.tvigle.ru/xml/index.php?prt={0}&id={1}&mode=1", prtName, id));
                    oWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                    oWebRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.0; GTB6.4; SLCC1; .NET CLR 2.0.50727; Media Center PC 5.0; InfoPath.2; .NET CLR 3.5.21022; .NET CLR 3.5.30729; .NET CLR 3.0.30618)";
                    oWebRequest.Accept = "*/*";

                    var doc = new XmlDocument();
                    using (var oWebResponse = (HttpWebResponse) oWebRequest.GetResponse())
                        {
                        // The whole response is read into a string and parsed with LoadXml inside
                        // the using block, before the response is disposed.
                        var reader = new StreamReader(oWebResponse.GetResponseStream());

                        doc.LoadXml(reader.ReadToEnd());
                        reader.Close();
                        }

                    // Only the first video element's videoLink attribute is used. With no video
                    // element, the indexer yields null and the Attributes access throws, which the
                    // catch turns into null.
                    string tvigleUrl = doc.GetElementsByTagName("video")[0].Attributes["videoLink"].Value;

                    if (string.IsNullOrEmpty(tvigleUrl))
                        return null;

                    movie.MovieUrl = tvigleUrl;
                    }
                catch (Exception ex)
                    {
                    ex.ToString();
                    return null;
                    }
                }
            else
                {
                // flashVars contains the original video url and other Urls in different quality
                // We select the best quality available which is usually higer resolution video
                // if available

                flashVars = HtmlCleaningHelper.DecodeString(flashVars);

                // Entries are separated by "||" and empty entries are dropped, so "a||b||" gives
                // two candidates.
                string[] urls = flashVars.Split(new[] {"||"}, StringSplitOptions.RemoveEmptyEntries);

                string highestUrl = null;
                int highestVal = 0;

                foreach (var candidateUrl in urls)
                    {
                    // The first number of a WxH pair is the width used for ranking; "H264-848x480"
                    // gives 848, because "264" is not followed by an x. Entries without such a
                    // pair keep size 0 and can never be chosen.
                    string sizeString = RegexHelper.GetRegExResult("(\\d+?)x\\d+", candidateUrl, true);

                    var size = 0;
                    if (!string.IsNullOrEmpty(sizeString))
                        {
                        try
                            {
                            // int.Parse throws on a width too large for int, and that entry is
                            // then skipped.
                            size = int.Parse(sizeString);
                            }
                        catch (Exception)
                            {
                            continue;
                            }

                        // The strict comparison keeps the earliest entry when widths are equal.
                        if (size > highestVal)
                            {
                            highestUrl = candidateUrl;
                            highestVal = size;
                            }
                        }
                    }

                // Null when no entry had a width above zero.
                if (string.IsNullOrEmpty(highestUrl))
                    return null;

                // Everything from the first "@@" onward is cut off, so "/v/x@@spark" becomes
                // "/v/x".
                if (highestUrl.Contains("@@"))
                    highestUrl = highestUrl.Substring(0, highestUrl.IndexOf("@@"));

                // Relative paths get the site root prefixed; URLs already starting with it are
                // kept as they are.
                movie.MovieUrl = highestUrl.StartsWith("http://www.dailymotion.com")
                                     ? highestUrl
                                     : string.Concat("http://www.dailymotion.com", highestUrl);
                }

            // Requires a "text - " prefix and drops an optional " - text" suffix, so "<title>Site
            // - My clip - Video</title>" gives "My clip".
            movie.Name = RegexHelper.GetRegExResult("<title>(?:.*?-\\s)(.+?)(?:\\s-.*?)?</title>", pageContent, false);
            movie.Name = HtmlCleaningHelper.CleanString(movie.Name);

            // No separate description is read; the cleaned name is reused.
            movie.Description = movie.Name;

            return movie;
            }

        #endregion
        }
    }
