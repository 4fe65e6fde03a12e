/*
 * Finds a video id in the page URL as the first seven consecutive digits or, failing that, through
 * a playlist id found after "fpl=" in the page. It then reads that video's details XML into a
 * Movie. Lookups that fail return null.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using CYDANO.Shared.Data.MovieFinder;

namespace CYDANO.Business.Components.MovieFinder.Solutions
{
	public class CrackleSolution
	{
		public Movie GetMovie(string url, string pageContent)
		{
			var regEx = new Regex(@"\d{7}");
			var id = regEx.Match(url).Value;			

			if (string.IsNullOrEmpty(id))
			{
				// Captures the digits after "fpl=" up to the first non-digit.
				var fpl = new Regex(@"fpl=(\d+?)\D").Match(pageContent).Groups[1].Value;

				if (string.IsNullOrEmpty(fpl))
				{
					return null;
				}

				var playlistVideoId = GetId(fpl);
				return string.IsNullOrEmpty(playlistVideoId) ? null : GenerateMovie("id=" + playlistVideoId);
			}
			return GenerateMovie("id=" + id);
		}

		private string GetId(string fpl)
		{
			try
			{
				var doc = new XmlDocument();
				doc.XmlResolver = null;

				var client = new WebClient();
				doc.Load(client.OpenRead("http://crackle.com/app/Playlist.ashx?id=" + fpl));

				// Reads the tn attribute of the document's second top-level node and takes the
				// first seven digits in it.
				var tn = doc.ChildNodes[1].Attributes["tn"].Value;

				var id = new Regex(@"\d{7}").Match(tn).Value;
				return id;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public Movie GenerateMovie(string idParam)
		{
			if (string.IsNullOrEmpty(idParam))
			{
				return null;
			}

			try
			{
				var movie = new Movie();

				var doc = new XmlDocument();
				doc.XmlResolver = null;

				var client = new WebClient();

				doc.Load(client.OpenRead("http://crackle.com/App/VidDetails.ashx?flags=-1" + "&" + idParam));

				// The server number is m + 1, zero-padded to two digits: m 4 gives media05, and m
				// 11 gives media12.
				var m = int.Parse(doc.ChildNodes[1].Attributes["m"].Value) + 1;

				movie.MovieUrl = "http://media" + (m > 9 ? m.ToString() : "0" + m.ToString()) + ".crackle.com/" + doc.ChildNodes[1].Attributes["p"].Value + "c400.flv";

				movie.Name = doc.ChildNodes[1].Attributes["t"].Value;
				movie.Description = doc.ChildNodes[1].Attributes["d"].Value;
				return movie;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
