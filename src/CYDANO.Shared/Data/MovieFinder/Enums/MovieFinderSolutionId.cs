/*
 * Which finder solution located a movie; the first value stands for none.
 */
namespace CYDANO.Shared.Data.MovieFinder.Enums
{
    public enum MovieFinderSolutionId
    {
        UndefinedSlutionId,
        Youtube,
        MovieFinderSolution
    }
}
