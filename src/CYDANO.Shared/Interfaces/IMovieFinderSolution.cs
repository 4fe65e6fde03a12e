using CYDANO.Shared.Data.MovieFinder;
using CYDANO.Shared.Data.MovieFinder.Enums;

namespace CYDANO.Shared.Interfaces
{
    /// <summary>
    /// Finds the movie behind a page of one video service
    /// </summary>
    public interface IMovieFinderSolution
    {
        MovieFinderSolutionId Id { get; }

        string ServiceName { get; }

        bool IsSolutionSuitable(string url);

        Movie GetMovie(string url, MovieQuality requestedQuality);
    }
}
