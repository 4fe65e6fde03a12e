/*
 * Resolves a video page URL to a Movie. It extracts a document id from the URL, requests a docinfo
 * response for that id, and pulls the title, description and first videoUrl out with regular
 * expressions. No exceptions are caught here, so request or read failures reach the caller. Null
 * is returned only when no id or no video URL is found.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using CYDANO.Business.Helpers;
using CYDANO.Shared.Data.MovieFinder;

#endregion

namespace CYDANO.Business.Components.MovieFinder.Solutions
    {
    /// <summary>
    ///   http://www.googlevideo.com/
    /// </summary>
    public class GoogleVideoSolution
        {
        #region Methods

        /// <summary>
        /// The id is embedded in a JSON object with a fixed language and fixed title and
        /// description lengths. The whole object is percent-escaped to form the query string.
        /// </summary>
        private string GetGoogleRequestUrl(string docIdString)
            {
            return "http://video.google.com/docinfo?"
                   + Uri.EscapeDataString(@"{""docid"":""" + docIdString + @""",""hl"":""en"",""title_len"":128,""desc_len"":1024}");
            }

        public Movie GetMovie(string url, string pageContent)
            {
            string docIdString = null;

            // docid= is tried first, then vid= preceded by & or ?. The value runs to the next & or
            // the end, so "?docid=-123&hl=en" gives "-123".
            var regex = new Regex("docid=(.+?)(?:$|&)");
            Match match = regex.Match(url);

            if (!match.Success || string.IsNullOrEmpty(match.Groups[1].Value))
                {
                regex = new Regex("(?:&|\\?)vid=(.+?)(?:$|&)");
                match = regex.Match(url);

                if (!match.Success || string.IsNullOrEmpty(match.Groups[1].Value))
                    return null;

                docIdString = match.Groups[1].Value;
                }
            else
                docIdString = match.Groups[1].Value;

            var request = (HttpWebRequest) WebRequest.Create(GetGoogleRequestUrl(docIdString));
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            string content;
            using (var reader = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                content = reader.ReadToEnd();
                }

            // Contains success node, apparently not needed:
            new Regex("\"success\":true").IsMatch(content);

            string description = RegexHelper.GetRegExResult("\"Description\":\"(.+?)\",", content, false);
            string title = RegexHelper.GetRegExResult("\"Title\":\"(.+?)\",", content, false);

            var videoUrls = new List<string>();

            // Each value runs up to the next backslash in the content. All non-empty values are
            // collected, but only the first is used.
            var videoUrlRegex = new Regex("videoUrl=(.+?)\\\\");
            for (Match videoUrlMatch = videoUrlRegex.Match(content); videoUrlMatch.Success; videoUrlMatch = videoUrlMatch.NextMatch())
                {
                if (!string.IsNullOrEmpty(videoUrlMatch.Groups[1].Value))
                    videoUrls.Add(videoUrlMatch.Groups[1].Value);
                }

            if (videoUrls.Count == 0)
                return null;

            // The chosen URL is percent-decoded, while the title and description are used as the
            // helper returned them.
            return new Movie
                       {
                           MovieUrl = Uri.UnescapeDataString(videoUrls[0]),
                           Name = title,
                           Description = description
                       };
            }

        #endregion
        }
    }
