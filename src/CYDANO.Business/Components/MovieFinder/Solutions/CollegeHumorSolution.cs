/*
 * Turns a page URL into a Movie by taking the first run of five or more digits as a video id and
 * reading the site's video XML for that id. Any failure in fetching or parsing, including a
 * missing element, yields null.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using CYDANO.Business.Helpers;
using CYDANO.Shared.Data.MovieFinder;

namespace CYDANO.Business.Components.MovieFinder.Solutions
{
	public class CollegeHumorSolution
	{
		public Movie GetMovie(string url, string pageContent)
		{
			var regEx = new Regex(@"\d{5,}");
			var id = regEx.Match(url).Value;

			if (string.IsNullOrEmpty(id))
			{
				return null;
			}

			return GenerateMovie(id);
		}

		public Movie GenerateMovie(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}

			try
			{
				var movie = new Movie();

				var playDoc = new XmlDocument();
				// A null resolver keeps the loader from fetching external DTDs or entities.
				playDoc.XmlResolver = null;

				var playRequest = (HttpWebRequest)WebRequest.Create("http://www.collegehumor.com/moogaloop/video:" + id);
				playRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
				playDoc.Load(playRequest.GetResponse().GetResponseStream());

				// Reads the file and caption children of the first video element.
				movie.MovieUrl = playDoc.GetElementsByTagName("video")[0]["file"].InnerText;

				movie.Name = playDoc.GetElementsByTagName("video")[0]["caption"].InnerText;
				movie.Name = HtmlCleaningHelper.CleanString(movie.Name);

				movie.Description = "unknown";

				return movie;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
