using System;
using CYDANO.Shared.Delegates.EventHandlers;

namespace CYDANO.Shared.Interfaces
{
    /// <summary>
    /// A component that does its work in the background and reports its progress and its end
    /// </summary>
    public interface IAsync
    {
        void RunAsync();

        void CancelAsync();

        event ProgressChangedHandler ProgressChanged;

        event WorkCompleatedHandler WorkCompleated;

        Exception Exception { get; }
    }
}
