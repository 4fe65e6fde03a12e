/*
 * Three separate exception types used by the download components. Only DownloaderException can
 * also wrap an inner exception.
 */
using System;

namespace CYDANO.Business.Components.Downloader.Exceptions
{
    public class DownloaderException : Exception
    {
        public DownloaderException(string message) : base(message)
        {
        }

        public DownloaderException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// This type derives straight from Exception, so a catch of DownloaderException does not catch
    /// it.
    /// </summary>
    public class SectionDownloaderException : Exception
    {
        public SectionDownloaderException(string message) : base(message)
        {
        }
    }

    public class MovieFinderException : Exception
    {
        public MovieFinderException(string message) : base(message)
        {
        }
    }
}
