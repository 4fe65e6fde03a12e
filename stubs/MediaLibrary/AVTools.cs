// Stand-in for the MediaLibrary FFmpeg binding: time helpers and constants.
using MediaLibrary.AVLib.Data;

namespace MediaLibrary.AVLib
{
    public class AVTools
    {
        /// <summary>Converts AV_TIME_BASE units (microseconds) to seconds.</summary>
        public static double ToTime(long time)
        {
            return time / 1000000.0;
        }
    }

    public class AVConstants
    {
        /// <summary>AV_TIME_BASE_Q = 1/1000000.</summary>
        public static readonly AVRational AV_TIME_BASE_Q = new AVRational(1, 1000000);
    }
}
