/*
 * Implements IConsoleWrapper with no working behavior: every method and both properties throw
 * NotSupportedException when used, and the two events are declared but never raised here. It can
 * stand where the interface type is required, but any attempt to run, cancel, or read or set its
 * values fails.
 */
using System;
using CYDANO.Shared.Delegates.EventHandlers;
using CYDANO.Shared.Interfaces;

namespace CYDANO.Business.ConsoleWrappers.StreamerWrapper
{
    public class StreamerWrapper : IConsoleWrapper
    {
        public void RunAsync()
        {
            throw new NotSupportedException();
        }

        public void CancelAsync()
        {
            throw new NotSupportedException();
        }

        public event ProgressChangedHandler ProgressChanged;
        public event WorkCompleatedHandler WorkCompleated;
        public Exception Exception
        {
            get { throw new NotSupportedException(); }
        }

        public string ArgumentsString
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public void RunAsync(string argumentsStr)
        {
            throw new NotSupportedException();
        }
    }
}
