/*
 * The exception type of the task processor, with or without an inner exception as its cause.
 */
using System;

namespace CYDANO.Business.Components.TaskProcessor.Exceptions
{
    public class TaskProcessorException : Exception
    {
        public TaskProcessorException(string message) : base(message)
        {
        }

        public TaskProcessorException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
