using System.Collections.Generic;
using CYDANO.Shared.Interfaces;

namespace CYDANO.Shared.Data
{
    public class TaskProcessorProgress : IAsyncProgress
    {
        /// <summary>Percents of each GUI task, by its id</summary>
        public Dictionary<int, int> GuiTasksProgressDictionary { get; set; }

        public int? Percents { get; set; }
    }
}
