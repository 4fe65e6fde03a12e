/*
 * An immutable progress report whose percents are fixed at construction and may be null.
 * Subclasses add the ids of what they report on.
 */
using CYDANO.Shared.Interfaces;

namespace CYDANO.Shared.Data.Async
{
    public class AsyncProgress : IAsyncProgress
    {
        private readonly int? percents;

        public AsyncProgress(int? percents)
        {
            this.percents = percents;
        }

        public int? Percents
        {
            get { return percents; }
        }
    }
}
