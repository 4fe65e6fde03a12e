// Stand-in for the MediaLibrary FFmpeg binding: the exception thrown when FFmpeg fails.
using System;

namespace MediaLibrary.AVLib.Exceptions
{
    public class AVLibException : Exception
    {
        public AVLibException(string message)
            : base(message)
        {
        }
    }
}
