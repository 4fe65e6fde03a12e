/*
 * Progress report passed to ProgressChanged handlers; the percentage is nullable, so it may be
 * absent.
 */
namespace CYDANO.Shared.Interfaces
{
    public interface IAsyncProgress
    {
        int? Percents { get; }
    }
}
