/*
 * Clamps a requested start and end, in whole seconds, to a media item whose start and duration are
 * given in microseconds (each unit is 10 TimeSpan ticks).
 */
using System;
using System.Linq;

namespace CYDANO.Business.Helpers
{
    public class DurationHelper
    {
        /// <summary>
        /// Example: media start 0 and duration 90,000,000, so 0 to 90 s; a target of 30 to 200
        /// gives start 30, duration 60. An end before the start gives a negative duration, which is
        /// not clamped.
        /// </summary>
        public static void GetStartAndDuration( int? targetStart, int? targetEnd, long mediaStart, long mediaDuration, out int start, out int duration )
        {
            int iStart = (int)(new TimeSpan( mediaStart*10 )).TotalSeconds;
            int iDur = (int)(new TimeSpan( mediaDuration*10 )).TotalSeconds;
            int iEnd = iStart + iDur;
            start = targetStart.HasValue ? Math.Max( targetStart.Value, iStart ) : iStart;
            int maxDur = iEnd - start;
            duration = targetEnd.HasValue ? (targetEnd.Value - start) : maxDur;
            if( duration > maxDur )
                duration = maxDur;
        }
    }
}
