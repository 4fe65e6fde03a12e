/*
 * Resolves a YouTube watch page URL into a Movie with a direct media URL, a quality, a title and a
 * description. The public GetMovie downloads the page through WebHelper and hands it to the
 * private GetMovie, which reads the player variables with GetSwfVarValue. When the page has no
 * format maps, it falls back to the get_video_info response. After that it tries a partner
 * playlist or a get_video URL built from the id and token, and finally GetMovieOld. When a map is
 * found, GetBestFormatIndex picks the entry whose format id best fits the requested quality, using
 * the preference arrays among the static fields.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CYDANO.Business.Helpers;
using CYDANO.Shared.Data.MovieFinder;
using CYDANO.Shared.Data.MovieFinder.Enums;
using CYDANO.Shared.Interfaces;

namespace CYDANO.Business.Components.MovieFinder.Solutions
{
    /// <summary>
    /// Holds no instance state: Id and ServiceName return constants, and every other member works
    /// only with its arguments and static read-only fields.
    /// </summary>
    public class YouTubeSolution : IMovieFinderSolution
    {
        public MovieFinderSolutionId Id
        {
            get
            {
                return id;
            }
        }

        public string ServiceName
        {
            get
            {
                return serviceName;
            }
        }

        #region public methods

        public bool IsSolutionSuitable(string url)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentException("url");

            return serviceUrlRegex.IsMatch(url);
        }

        /// <summary>
        /// Returns null when the download gives an empty or null string. Otherwise the private
        /// overload does all the parsing, and it can still return null through GetMovieOld.
        /// </summary>
        public Movie GetMovie(string url, MovieQuality requestedQuality)
        {
            #region parameters validation

            if (string.IsNullOrEmpty(url))
                throw new ArgumentException("url");
            if (requestedQuality == null)
                throw new ArgumentNullException("requestedQuality");

            #endregion

            string responseString = WebHelper.GetResponseString(url);
            if (string.IsNullOrEmpty(responseString))
                return null;

            return GetMovie(url, responseString, requestedQuality);
        }

        /// <summary>
        /// Last-resort parser, reached only when the private GetMovie found no media URL. It needs
        /// a watch_fullscreen?fs=... sequence up to the first ';' and returns null without it. It
        /// reads video_id, t, fs and hl from that text, where each value must be followed by &amp;
        /// or an apostrophe. It then composes a get_video URL; Quality is left unset here.
        /// </summary>
        [Obsolete]
        private static Movie GetMovieOld(string pageContent)
        {
            #region parameters validation


            if (string.IsNullOrEmpty(pageContent))
                throw new ArgumentException("pageContent");

            #endregion

            var r = new Regex(@"watch_fullscreen\?(fs=.+?);");
            Match m = r.Match(pageContent);

            if (!m.Success)
                return null;

            string flashVars = m.Groups[1].Value;

            if (string.IsNullOrEmpty(flashVars))
                return null;

            string videoId = RegexHelper.GetRegExResult(@"(?:^|&)video_id=(.+?)(?:&|')", flashVars);
            string token = RegexHelper.GetRegExResult(@"(?:^|&)t=(.+?)(?:&|')", flashVars);
            string fs = RegexHelper.GetRegExResult(@"(?:^|&)fs=(.+?)(?:&|')", flashVars);
            string hl = RegexHelper.GetRegExResult(@"(?:^|&)hl=(.+?)(?:&|')", flashVars);

            var foundedMovie = new Movie
            {
                    MovieUrl = string.Format("http://youtube.com/get_video?fs={0}&video_id={1}&hl={2}&t={3}", fs, videoId, hl, token),
                    Name = RegexHelper.GetRegExResult(@"&title=(.*?)('|&)", pageContent, false),
                    Description = RegexHelper.GetRegExResult(@"<meta name=""description"" content=""(.*?)"">", pageContent, false)
            };

            return foundedMovie;
        }

        /// <summary>
        /// Sources are tried in a fixed order: format maps in the page, then the same maps from
        /// get_video_info, then a partner playlist or a get_video link, and finally GetMovieOld.
        /// Each step runs only if the earlier ones produced no map or URL.
        /// </summary>
        private static Movie GetMovie(string url, string pageContent, MovieQuality requestedQuality)
        {
            #region parameters validation

            if (string.IsNullOrEmpty(url))
                throw new ArgumentException("url");
            if (string.IsNullOrEmpty(pageContent))
                throw new ArgumentException("pageContent");
            if (requestedQuality == null)
                throw new ArgumentNullException("requestedQuality");
            #endregion

            string movieUrl = null;
            MovieQuality foundQuality = null;


            // The player URL is only used later, and only for rtmp media URLs.
            string playerUrl = GetPlayerUrl(pageContent);

            // Page values take precedence over get_video_info. For example, a token found here is
            // kept even when get_video_info also supplies one.
            string urlMap = GetSwfVarValue("fmt_url_map", pageContent);
            string videoId = GetSwfVarValue("video_id", pageContent);
            string token = GetSwfVarValue("t", pageContent);
            string partnerId = GetSwfVarValue("partnerid", pageContent);
            string mediaId = GetSwfVarValue("mediaid", pageContent);
            string conn = GetSwfVarValue("conn", pageContent);
            string streamMap = GetSwfVarValue("fmt_stream_map", pageContent);

            string foundedTitle = null;

            // The id is taken from the request url only when the page yields none of these four
            // values. For example, .../watch?v=abc123&feature=x gives abc123, and a url without
            // /watch?v= gives no id.
            if (string.IsNullOrEmpty(urlMap) && string.IsNullOrEmpty(streamMap) && string.IsNullOrEmpty(conn) && string.IsNullOrEmpty(videoId))
            {
                videoId = RegexHelper.GetRegExResult(@"/watch\?v=(\S+?)(?:&|$)", url, true, RegexOptions.IgnoreCase);
            }


            // get_video_info is requested only when no map or conn exists but an id is known. Only
            // its token is percent-unescaped. Its title is form-decoded ('+' to space, then
            // unescaped) and is used only if the page has no title meta tag.
            if (string.IsNullOrEmpty(urlMap) && string.IsNullOrEmpty(streamMap) && string.IsNullOrEmpty(conn) && !string.IsNullOrEmpty(videoId))
            {
                string videoInfo = GetVideoInfo(videoId);
                if (!string.IsNullOrEmpty(videoInfo))
                {
                    urlMap = GetInfoVarValue("fmt_url_map", videoInfo, false);
                    streamMap = GetInfoVarValue("fmt_stream_map", videoInfo, false);
                    conn = GetInfoVarValue("conn", videoInfo, false);
                    if (string.IsNullOrEmpty(token))
                        token = GetInfoVarValue("token", videoInfo, true);

                    foundedTitle = GetInfoVarValue("title", videoInfo, false);
                    if (!string.IsNullOrEmpty(foundedTitle))
                    {
                        foundedTitle = foundedTitle.Replace("+", " ");
                        foundedTitle = Uri.UnescapeDataString(foundedTitle);
                    }
                }
            }

            // With no map at all, partner id "2" plus a media id uses the partner playlist. The
            // URL is the CDATA of the asseturl element, prefixed with a fixed host path. Otherwise
            // a get_video URL needs both the video id and the token. If neither case applies,
            // movieUrl stays null.
            if (string.IsNullOrEmpty(urlMap) && string.IsNullOrEmpty(streamMap) && string.IsNullOrEmpty(conn))
            {
                if (!string.IsNullOrEmpty(partnerId) && !string.IsNullOrEmpty(mediaId) && partnerId == "2")
                {
                    string mediaInfo = GetESPNInfo(mediaId);
                    var r = new Regex(@"\<asseturl.+?\>\<!\[CDATA\[(.+?)\]\]\>\<\/asseturl\> ");
                    // A failed playlist download gives null, and matching against an empty string
                    // then simply fails.
                    Match m = r.Match(mediaInfo ?? string.Empty);
                    if (m.Success)
                    {
                        string tempUrl = m.Groups[1].Value;
                        if (!string.IsNullOrEmpty(tempUrl))
                            movieUrl = "http://seavideo-ak.espn.go.com/motion/" + tempUrl;
                    }
                }
                else if (!string.IsNullOrEmpty(videoId) && !string.IsNullOrEmpty(token))
                {
                    movieUrl = String.Format("http://www.youtube.com/get_video?video_id={0}&t={1}", videoId, token);
                }
            }
            else
            {
                string maps;
                int lengthOfFormat;
                if (!string.IsNullOrEmpty(urlMap) && urlMap.Contains("http%3A%2F%2F"))
                {
                    maps = urlMap;
                    lengthOfFormat = 2;
                }
                else
                {
                    maps = !string.IsNullOrEmpty(streamMap) ? streamMap : conn;
                    lengthOfFormat = 3;
                }

                if (!string.IsNullOrEmpty(maps))
                {
                    // Unescaping once turns escaped commas and pipes into the separators split
                    // below. A %252C produced by GetSwfVarValue comes back only as %2C, so it
                    // stays inside an entry.
                    maps = Uri.UnescapeDataString(maps);

                    string[] parsedMaps = maps.Contains(",") ? maps.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new[] { maps };

                    if (parsedMaps.Length > 0)
                    {
                        var formats = new List<string>();

                        for (int i = 0; i != parsedMaps.Length; i++)
                        {
                            string[] mapParts = parsedMaps[i].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                            // One malformed entry ends the scan. formats.Count then falls short of
                            // parsedMaps.Length, and no URL is taken from this map.
                            if (mapParts.Length != lengthOfFormat)
                                break;

                            formats.Add(mapParts[0]);
                        }

                        if (formats.Count == parsedMaps.Length)
                        {
                            int index = GetBestFormatIndex(formats, requestedQuality, out foundQuality);

                            // The URL is the text after the last '|', so for three-part entries
                            // the middle part is skipped. The index lines up with parsedMaps
                            // because formats was filled in the same order.
                            movieUrl = parsedMaps[index].Substring(parsedMaps[index].LastIndexOf('|') + 1);
                        }
                    }
                }
            }

            // With no URL from any source, the whole result comes from GetMovieOld, including its
            // possible null.
            if (string.IsNullOrEmpty(movieUrl))
                return GetMovieOld(pageContent);

            var foundedMovie = new Movie();
            foundedMovie.MovieUrl = movieUrl;
            // foundQuality is set only on the format-map path; every other path leaves it null and
            // gets UndefidenQuality.
            foundedMovie.Quality = foundQuality ?? MovieQuality.UndefidenQuality;

            // rtmp URLs carry the embedded player URL after an @playerUrl= marker, but only when
            // the page had one.
            if (foundedMovie.MovieUrl.StartsWith("rtmp", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(playerUrl))
                foundedMovie.MovieUrl = foundedMovie.MovieUrl + "@playerUrl=" + playerUrl;

            // Name priority: the title meta tag, then the get_video_info title, then the unescaped
            // rv.5.title player variable, and otherwise "Unknown".
            foundedMovie.Name = RegexHelper.GetRegExResult(@"<meta name=""title"" content=""(.*?)"">", pageContent, true);
            if (string.IsNullOrEmpty(foundedMovie.Name))
            {
                if (!string.IsNullOrEmpty(foundedTitle))
                {
                    foundedMovie.Name = foundedTitle;
                }
                else
                {
                    // The name is a regex fragment inside GetSwfVarValue, so its dots are escaped
                    // to match literally.
                    foundedMovie.Name = GetSwfVarValue("rv\\.5\\.title", pageContent);
                    foundedMovie.Name = !string.IsNullOrEmpty(foundedMovie.Name) ? Uri.UnescapeDataString(foundedMovie.Name) : "Unknown";
                }
            }
            

            // Undoes the double-encoded entities &amp;quot;, &amp;amp; and &amp;#39;, and turns an
            // encoded <br> into a space, before CleanDoubleSpaces runs.
            foundedMovie.Name = HtmlCleaningHelper.CleanDoubleSpaces(foundedMovie.Name.Replace("&amp;quot;", "\"").Replace("&amp;amp;", "&").Replace("&lt;br&gt;", " ").Replace("&amp;#39;", "'"));

            foundedMovie.Description = RegexHelper.GetRegExResult(@"<meta name=""description"" content=""(.*?)"">", pageContent, false);
            foundedMovie.Description = HtmlCleaningHelper.CleanDoubleSpaces(foundedMovie.Description.Replace("&amp;quot;", "\"").Replace("&amp;amp;", "&").Replace("&lt;br&gt;", " ").Replace("&amp;#39;", "'"));
           
            return foundedMovie;
        }

        /// <summary>
        /// Known ids map as follows: 37 and 22 to HighQuality, 35 to MediumQuality, 34 and 18 to
        /// LowQuality, and 5 to Flv. Each of these returns a new MovieQuality; any other id returns
        /// MovieQuality.UndefidenQuality.
        /// </summary>
        private static MovieQuality GetMovieQualityByFormatId(string formatId)
        {
            if (string.IsNullOrEmpty(formatId))
                throw new ArgumentException("formatId");


            if (formatId == "37" || formatId == "22")
                return new MovieQuality(MovieQuality.MovieQualityType.HighQuality);

            if (formatId == "35")
                return new MovieQuality(MovieQuality.MovieQualityType.MediumQuality);

            if (formatId == "34" || formatId == "18")
                return new MovieQuality(MovieQuality.MovieQualityType.LowQuality);

            if (formatId == "5")
                return new MovieQuality(MovieQuality.MovieQualityType.Flv);

            return MovieQuality.UndefidenQuality;
        }

        /// <summary>
        /// Index 0 is chosen when there is only one format, or when no id from the preference list
        /// is present. Otherwise the first preferred id found in availableFormats wins. Example: a
        /// HighQuality request with 22, 18, 34 available walks 35, 18, ... and finds 18 at index 1,
        /// so foundQuality is LowQuality.
        /// </summary>
        private static int GetBestFormatIndex(List<string> availableFormats, MovieQuality requestedQuality, out MovieQuality foundQuality)
        {
            #region parameters validation

            if (availableFormats == null)
                throw new ArgumentNullException("availableFormats");
            if (requestedQuality == null)
                throw new ArgumentNullException("requestedQuality");

            #endregion

            // The map parser never passes an empty list, because it calls this only when
            // formats.Count equals a positive parsedMaps.Length.
            if (availableFormats.Count == 0)
                throw new InvalidOperationException("availableFormats array can't be empty");


            //if only 1 element is available -> no need to search
            if (availableFormats.Count == 1)
            {
                foundQuality = GetMovieQualityByFormatId(availableFormats[0]);
                return 0;
            }

            IEnumerable<string> formatsByQuality = GetFormatsByQuality(requestedQuality);
            foreach (string format in formatsByQuality)
            {
                if (availableFormats.Contains(format))
                {
                    int index = availableFormats.IndexOf(format);
                    foundQuality = GetMovieQualityByFormatId(availableFormats[index]);
                    return index;
                }
            }

            //if cannot satisfy the requested quality
            foundQuality = GetMovieQualityByFormatId(availableFormats[0]);
            return 0;
        }

        /// <summary>
        /// Returns the shared static arrays themselves, so callers must not modify them. Any
        /// quality type not listed in the switch uses the medium list.
        /// </summary>
        private static IEnumerable<string> GetFormatsByQuality(MovieQuality requestedQuality)
        {
            #region parameters validation

            if (requestedQuality == null)
                throw new ArgumentNullException("requestedQuality");

            #endregion

            switch (requestedQuality.Quality)
            {
                case MovieQuality.MovieQualityType.MaximumQuality:
                    return maximumQualityFormats;
                case MovieQuality.MovieQualityType.HighQuality:
                    return hiQualityFormats;
                case MovieQuality.MovieQualityType.MediumQuality:
                    return mediumQualityFormats;
                case MovieQuality.MovieQualityType.LowQuality:
                    return lowQualityFormats;
                default:
                    return mediumQualityFormats;
            }
        }

        /// <summary>
        /// Returns the text after the first v= up to the next &amp; or the end of the url, or null
        /// when there is no v=. For example, watch?v=abc&amp;t=1 gives abc.
        /// </summary>
        public static string GetIdByUrl(string url)
        {
            #region parameters validation

            if (string.IsNullOrEmpty(url))
                throw new ArgumentException("url");

            #endregion

            Match m = idByUrlRegex.Match(url);

            return !m.Success ? null : m.Groups[1].Value;
        }

        #endregion

        #region IMovieFinderSolution members

     

        /// <summary>
        /// Interface entry point with no quality preference. It passes
        /// MovieQuality.UndefidenQuality, so GetFormatsByQuality chooses the list by that value's
        /// Quality.
        /// </summary>
        public Movie GetMovie(string url)
        {
            #region parameters validation

            if (string.IsNullOrEmpty(url))
                throw new ArgumentException("url");

            #endregion


            return GetMovie(url, MovieQuality.UndefidenQuality);
        }

        #endregion

        #region private methods

        private static string GetPlayerUrl(string pageContent)
        {
            #region parameters validation

            if (string.IsNullOrEmpty(pageContent))
                throw new ArgumentException("pageContent");

            #endregion

            var r = new Regex(@"<param name=\\""movie\\"" value=\\""(.+?)\\"">");
            Match m = r.Match(pageContent);

            if (m.Success)
            {
                return m.Groups[1].Value.Replace(@"\", "");
            }

            return null;
        }

        /// <summary>
        /// Tries four patterns in order, each only if the previous one found nothing. They are a
        /// "name": "value" pair inside braces, the same inside var swfArgs, name=value inside var
        /// swfHTML, and name=value anywhere. varName is used as a regex fragment. Only a
        /// brace-style hit is re-escaped, so its value is percent-encoded like the others before
        /// the single UnescapeDataString in the map parser.
        /// </summary>
        private static string GetSwfVarValue(string varName, string pageContent)
        {
            #region parameters validation

            if (string.IsNullOrEmpty(varName))
                throw new ArgumentException("varName");
            if (string.IsNullOrEmpty(pageContent))
                throw new ArgumentException("pageContent");

            #endregion

            string foundedResult = RegexHelper.GetRegExResult("{.*?\"" + varName + "\"\\s*?:\\s*?\"(.*?)\".*?}", pageContent, true);
            if (!string.IsNullOrEmpty(foundedResult))
                foundedResult = foundedResult.Replace(":","%3A").Replace(@"\/", "%2F").Replace("%2C", "%252C").Replace("?","%3F").Replace("=","%3D").Replace("&", "%26").Replace(@"\u0026", "%26");

            if (string.IsNullOrEmpty(foundedResult))
            {
                foundedResult = RegexHelper.GetRegExResult("var\\s+?swfArgs\\s*?=\\s*?{.*?\"" + varName + "\"\\s*?:\\s*?\"(.*?)\".*?}", pageContent, true);    
            }

            if (string.IsNullOrEmpty(foundedResult))
            {

                foundedResult = RegexHelper.GetRegExResult("var\\s+?swfHTML\\s+?=.+?(?:&|^|\")" + varName + "=(.+?)(?:&|$|\")", pageContent, true);
            }

            if (string.IsNullOrEmpty(foundedResult))
            {

                foundedResult = RegexHelper.GetRegExResult("(?:&|^|\")" + varName + "=(.+?)(?:&|$|\")", pageContent, true);
            }

            return foundedResult;
        }

        /// <summary>
        /// Reads name=value from query-string style text. The value runs to the next &amp; or the
        /// end and may be empty. It is percent-unescaped only on request, and the token is the only
        /// caller that asks.
        /// </summary>
        private static string GetInfoVarValue(string varName, string pageContent, bool unescape)
        {
            #region parameters validation

            if (string.IsNullOrEmpty(varName))
                throw new ArgumentException("varName");
            if (string.IsNullOrEmpty(pageContent))
                throw new ArgumentException("pageContent");

            #endregion

            string foundedResult = RegexHelper.GetRegExResult("(?:&|^)" + varName + "=(.*?)(?:&|$)", pageContent, true);
            if (!string.IsNullOrEmpty(foundedResult))
            {
                if (unescape)
                {
                    foundedResult = Uri.UnescapeDataString(foundedResult);
                }
            }

            return foundedResult;
        }

        /// <summary>
        /// Returns the get_video_info response for the id, with an empty or null response turned
        /// into null.
        /// </summary>
        private static string GetVideoInfo(string videoId)
        {
            #region parameters validation

            if (string.IsNullOrEmpty(videoId))
                throw new ArgumentException("videoId");

            #endregion

            string responseString = WebHelper.GetResponseString(string.Format("http://www.youtube.com/get_video_info?&video_id={0}", videoId));
            if (string.IsNullOrEmpty(responseString))
                return null;

            return responseString;
        }

        /// <summary>
        /// Returns the partner playlist for the media id, or null; the caller copes with null by
        /// matching against an empty string.
        /// </summary>
        private static string GetESPNInfo(string mediaId)
        {
            #region parameters validation

            if (string.IsNullOrEmpty(mediaId))
                throw new ArgumentException("mediaId");

            #endregion

            string responseString = WebHelper.GetResponseString(string.Format("http://sports.espn.go.com/videohub/mpf/config/player/playlist.xml?player=youtube09&id={0}", mediaId));
            if (string.IsNullOrEmpty(responseString))
                return null;

            return responseString;
        }
        #endregion

        #region Static fields

        private static readonly Regex serviceUrlRegex = new Regex(@"http://\S*youtube.com/\S+", RegexOptions.Compiled);
        private const MovieFinderSolutionId id = MovieFinderSolutionId.Youtube;
        private const string serviceName = "Youtube";

        /// <summary>
        /// All four preference arrays hold the same six ids in different orders, so any map made
        /// only of those ids can be matched. Each array is walked front to back by
        /// GetBestFormatIndex.
        /// </summary>
        private static readonly string[] maximumQualityFormats = new[]
        {
            "37",
            "22",
            "35",
            "18",
            "34",
            "5"
        };

        /// <summary>
        /// A HighQuality request tries 35 first, which GetMovieQualityByFormatId rates as medium,
        /// then 18, and only then 22.
        /// </summary>
        private static readonly string[] hiQualityFormats = new[]
        {
            "35",
            "18",
            "22",
            "34",
            "37",
            "5"
        };

        private static readonly string[] mediumQualityFormats = new[]
        {
            "34",
            "18",
            "35",
            "5",
            "22",
            "37",
        };

        private static readonly string[] lowQualityFormats = new[]
        {
            "5",
            "34",
            "18",
            "35",
            "22",
            "37",
        };

        private static readonly Regex idByUrlRegex = new Regex(@"v=(.+?)(?:$|&)",RegexOptions.Compiled);
        #endregion
    }

    public class YouTubeSolutionTemp
    {
    }
}
