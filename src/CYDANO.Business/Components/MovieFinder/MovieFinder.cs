/*
 * Routes a page URL to the first registered IMovieFinderSolution whose IsSolutionSuitable accepts
 * it, so array order decides precedence; the array holds only a YouTubeSolution instance. Lookups
 * that match nothing fall back to MovieFinderSolutionId.UndefinedSlutionId, the name "unknown", or
 * a null movie.
 */
using System;
using CYDANO.Business.Helpers;
using CYDANO.Business.Components.MovieFinder.Solutions;
using CYDANO.Shared.Data.MovieFinder;
using CYDANO.Shared.Data.MovieFinder.Enums;
using CYDANO.Shared.Interfaces;

namespace CYDANO.Business.Components.MovieFinder
{
	public class MovieFinder
	{
		#region Private members		

		private static readonly IMovieFinderSolution[] solutionsList = new IMovieFinderSolution[] 
			{ 
				new YouTubeSolution()
			};

		#endregion

		public static MovieFinderSolutionId GetSolutionIdByUrl(string url)
		{
			foreach (var solution in solutionsList)
			{
				if (solution.IsSolutionSuitable(url))
				{
					return solution.Id;
				}
			}
			return MovieFinderSolutionId.UndefinedSlutionId;
		}

		public static string GetSolutionName(MovieFinderSolutionId solutionId)
		{
			foreach (var solution in solutionsList)
			{
				if (solution.Id.Equals(solutionId))
				{
					return solution.ServiceName;
				}
			}
			return "unknown";
		}

		/// <summary>
		/// Returns null when no solution matches, when the matching solution returns null, or when
		/// probing is requested and MovieUrl is empty. Otherwise the movie is stamped with the
		/// solution's Id and, when probing, with the result of WebHelper.ProbeUrl.
		/// </summary>
		public static Movie GetMovie(string url, MovieQuality requestedQuality, bool doProbe)
		{
			foreach (var solution in solutionsList)
			{
				if (solution.IsSolutionSuitable(url))
				{
					var result = solution.GetMovie(url, requestedQuality);

					if (result == null)
					{
						return null;
					}

					result.SolutionId = solution.Id;

					if (doProbe)
					{
						if (string.IsNullOrEmpty(result.MovieUrl))
						{
							return null;
						}
						result.MovieUrlProbe = WebHelper.ProbeUrl(result.MovieUrl);
					}

					return result;
				}
			}
			return null;
		}

		public static Movie GetMovie(string url, bool doProbe)
		{
			return GetMovie(url, MovieQuality.UndefidenQuality, doProbe);
		}
	}
}
