/*
 * The exception type of the converters, optionally wrapping the exception that caused it.
 */
using System;

namespace CYDANO.Shared.Converters
{
    public class ConverterException : Exception
    {
        public ConverterException(string message) : base(message)
        {
        }

        public ConverterException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
