/*
 * The processor's final report, with the tasks it ran and its success and cancelled flags.
 */
using System.Collections.Generic;
using CYDANO.Shared.Interfaces;

namespace CYDANO.Shared.Data
{
    public class TaskProcessorWorkResult : IAsyncWorkResult
    {
        public ICollection<Task> Tasks { get; set; }

        public bool Success { get; set; }

        public bool Cancelled { get; set; }
    }
}
