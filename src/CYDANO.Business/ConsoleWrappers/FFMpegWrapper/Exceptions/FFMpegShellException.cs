/*
 * Defines the exceptions for the FFMpeg shell wrapper: a base type with an optional message, and
 * two subtypes that record a file name and add it to their ToString output. Catching the base type
 * handles both file cases.
 */
using System;

namespace CYDANO.Business.ConsoleWrappers.FFMpegWrapper.Exceptions
{
    public class FFMpegShellException : Exception
    {
        public FFMpegShellException() : base()
        {
        }

        public FFMpegShellException(string message) : base(message)
        {
        }
    }

    public class FFMpegShellAlreadyExistsException : FFMpegShellException
    {
        private string fileName;

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public override string ToString()
        {
            // Appends the file detail after the standard exception text. A null name prints as
            // empty quotes, e.g. file "" already exists.
            return base.ToString() + ": file \"" + (fileName ?? String.Empty) + "\" already exists";
        }

        public FFMpegShellAlreadyExistsException() : base()
        {
        }

        /// <summary>
        /// Only the name is stored. Message keeps its default text, so the name is reachable
        /// through FileName and ToString, not through Message.
        /// </summary>
        public FFMpegShellAlreadyExistsException(string fileName) : base()
        {
            this.fileName = fileName;
        }
    }

    public class FFMpegShellFileNotFoundException : FFMpegShellException
    {
        private string fileName;

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public override string ToString()
        {
            return base.ToString() + ": file \"" + (fileName ?? String.Empty) + "\" not found";
        }

        public FFMpegShellFileNotFoundException() : base()
        {
        }

        /// <summary>
        /// As with the sibling type, the name shows up through FileName and ToString rather than
        /// Message.
        /// </summary>
        public FFMpegShellFileNotFoundException(string fileName) : base()
        {
            this.fileName = fileName;
        }
    }
}
