/*
 * The outcome passed to WorkCompleated handlers: whether the work succeeded or was cancelled.
 */
namespace CYDANO.Shared.Interfaces
{
    public interface IAsyncWorkResult
    {
        bool Success { get; }

        bool Cancelled { get; }
    }
}
