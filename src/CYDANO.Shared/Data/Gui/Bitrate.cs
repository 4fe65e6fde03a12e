namespace CYDANO.Shared.Data.Gui
{
    public class Bitrate
    {
        public static readonly Bitrate SameAsSource = new Bitrate { IsSameAsSource = true };

        /// <summary>The codec fixes the bitrate (PCM, FLAC, FFV1, DV)</summary>
        public static readonly Bitrate Fixed = new Bitrate { IsFixed = true };

        public Bitrate()
        {
            Value = new Rational(0, 1);
        }

        public Bitrate(int kbps) : this(kbps, 1)
        {
        }

        public Bitrate(int num, int den)
        {
            Value = new Rational(num, den);
        }

        /// <summary>Kbit a second</summary>
        public Rational Value { get; set; }

        public bool IsSameAsSource { get; set; }

        public bool IsFixed { get; set; }

        /// <summary>The bits a second as ffmpeg takes them after -b and -ab, or the name a user reads</summary>
        public string ToString(bool forFFMpeg)
        {
            if (IsSameAsSource)
                return "Same as source";
            if (IsFixed)
                return "Fixed";

            return forFFMpeg
                ? ((long)Value.Num * 1000 / Value.Den).ToString()
                : string.Format("{0} kbit/s", (decimal)Value.Num / Value.Den);
        }
    }
}
