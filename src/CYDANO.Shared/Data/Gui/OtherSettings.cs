namespace CYDANO.Shared.Data.Gui
{
    public class OtherSettings
    {
        /// <summary>Seconds from the start of the source; null for its start</summary>
        public int? StartTime { get; set; }

        /// <summary>Seconds from the start of the source; null for its end</summary>
        public int? EndTime { get; set; }
    }
}
