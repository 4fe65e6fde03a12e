/*
 * A progress report of one conversion. The task id and projection id together name which output
 * file of which task reached the given percents.
 */
using CYDANO.Shared.Data.Async;

namespace CYDANO.Shared.Data.Converter
{
    public class ConvertingProgress : AsyncProgress
    {
        private readonly int taskId;
        /// <summary>
        /// This is the projection's own id within its task, so it is meaningful only together with
        /// TaskId.
        /// </summary>
        private readonly int projectionId;

        public ConvertingProgress(int taskId, int projectionId, int? percents) : base(percents)
        {
            this.taskId = taskId;
            this.projectionId = projectionId;
        }

        public int TaskId
        {
            get { return taskId; }
        }

        public int ProjectionId
        {
            get { return projectionId; }
        }
    }
}
