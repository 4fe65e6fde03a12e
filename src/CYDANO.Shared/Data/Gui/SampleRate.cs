namespace CYDANO.Shared.Data.Gui
{
    public class SampleRate
    {
        public static readonly SampleRate SameAsSource = new SampleRate { IsSameAsSource = true };

        public SampleRate()
        {
        }

        public SampleRate(int hz)
        {
            Value = hz;
        }

        /// <summary>Hz</summary>
        public int Value { get; set; }

        public bool IsSameAsSource { get; set; }

        /// <summary>The rate as ffmpeg takes it after -ar, or the name a user reads</summary>
        public string ToString(bool forFFMpeg)
        {
            if (IsSameAsSource)
                return "Same as source";

            return forFFMpeg ? Value.ToString() : string.Format("{0} Hz", Value);
        }
    }
}
