/*
 * Scrapes a video page's HTML for three script values and joins them into MovieUrl, then takes the
 * title and meta description as name and description. Each value is tried with one quote style and
 * then the other. If any of the three URL parts is missing the result is null, while a missing
 * title or description becomes "Unknown".
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using CYDANO.Business.Helpers;
using CYDANO.Shared.Data.MovieFinder;

namespace CYDANO.Business.Components.MovieFinder.Solutions
{
	public class BreakSolution
	{
		public Movie GetMovie(string url, string pageContent)
		{
			var movie = new Movie();

			var regEx = new Regex(@"sGlobalFileName\s*?=\s*?'(.+?)'");
			var match = regEx.Match(pageContent);
			if (!match.Success)
			{
				regEx = new Regex(@"sGlobalFileName\s*?=\s*?""(.+?)""");
				match = regEx.Match(pageContent);
			}
			if (!match.Success)
			{
				return null;
			}
			var sGlobalFileName = match.Groups[1].Value;

			regEx = new Regex(@"var\s+?videoPath\s*?=\s*?sGlobalFileName\s*?\+\s*?'(.+?)'\s*?;");
			match = regEx.Match(pageContent);
			if (!match.Success)
			{
				regEx = new Regex(@"var\s+?videoPath\s*?=\s*?sGlobalFileName\s*?\+\s*?""(.+?)""\s*?;");
				match = regEx.Match(pageContent);
			}
			if (!match.Success)
			{
				return null;
			}
			var videoPart = match.Groups[1].Value;

			regEx = new Regex(@"flashVars.icon\s*?=\s*?""(.+?)""");
			match = regEx.Match(pageContent);
			if (!match.Success)
			{
				regEx = new Regex(@"flashVars.icon\s*?=\s*?'(.+?)'");
				match = regEx.Match(pageContent);
			}
			if (!match.Success)
			{
				return null;
			}
			var version = match.Groups[1].Value;

			// With captures A, B and C, the URL is A + B + "?" + C.
			movie.MovieUrl = sGlobalFileName + videoPart + "?" + version;

			// The lazy capture followed by an optional group drops a trailing " Video" or
			// "&nbsp;Video" from the title.
			regEx = new Regex(@"<title>(.+?)(?:&nbsp;Video|\sVideo)?</title>");
			match = regEx.Match(pageContent);
			movie.Name = match.Success ? match.Groups[1].Value : "Unknown";

			regEx = new Regex(@"<meta\s+name\s*=\s*""description""\s+content\s*=\s*""(.+?)""\s*/?>");
			match = regEx.Match(pageContent);
			movie.Description = match.Success ? match.Groups[1].Value : "Unknown";

			movie.Description = movie.Description.Replace("&eacute;", "e").Replace("&#39;", "'").Replace("&quot;", "\"");

			// Anchor tags are replaced by their inner text, after the three entities have been
			// unescaped.
			movie.Description = Regex.Replace(movie.Description, @"<a.+?>(.+?)</a>", linkMatch => linkMatch.Groups[1].Value);

			return movie;
		}
	}
}
