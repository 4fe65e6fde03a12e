/*
 * The end of one conversion, tagged with the task id and projection id. Together the two ids pick
 * out the output file whose success or cancellation is reported.
 */
using CYDANO.Shared.Data.Async;

namespace CYDANO.Shared.Data.Converter
{
    public class ConvertingResult : AsyncWorkResult
    {
        private readonly int taskId;
        private readonly int projectionId;

        public ConvertingResult(int taskId, int projectionId, bool success, bool cancelled) : base(success, cancelled)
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
