/*
 * An immutable end-of-work result. Success and Cancelled are separate flags set once in the
 * constructor, so a caller reads both rather than deriving one from the other.
 */
using CYDANO.Shared.Interfaces;

namespace CYDANO.Shared.Data.Async
{
    public class AsyncWorkResult : IAsyncWorkResult
    {
        private readonly bool success;
        private readonly bool cancelled;

        public AsyncWorkResult(bool success, bool cancelled)
        {
            this.success = success;
            this.cancelled = cancelled;
        }

        public bool Success
        {
            get { return success; }
        }

        public bool Cancelled
        {
            get { return cancelled; }
        }
    }
}
