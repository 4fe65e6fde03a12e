/*
 * Static helpers turn a count and a total into a percentage capped at 100, compute a transfer rate
 * from a start time, and scale a percentage to a bar width. A value from GetPercents can go
 * straight into the decimal overload of GetPercentsWidth, which rejects anything outside 0 to 100.
 */
using System;

namespace CYDANO.Business.Helpers
{
    public class MathHelper
    {
        public static decimal GetPercents(long value, long total)
        {
            if (value == 0 || total == 0)
                return 0m;

            // For example, 50 of 200 gives 0.25 * 100 = 25, and 300 of 200 gives 150, which the
            // next check caps at 100. Negative inputs are not capped.
            decimal returnValue = decimal.Divide(value, total) * 100m;

            if (returnValue > 100)
                return 100;

            return returnValue;
        }

        public static int GetSpeed(DateTime downloadingStartTime, long bytesDownloaded)
        {
            // The rate is bytes per second measured against local time. The zero-tick check avoids
            // dividing by zero when no time has passed.
            TimeSpan diff = DateTime.Now.Subtract(downloadingStartTime);
            if (diff.Ticks == 0)
                return 0;
            // The cast truncates the result, so 1,000,000 bytes over 4 seconds gives 250000.
            int speed = (int)((double)bytesDownloaded / diff.TotalSeconds);
            return speed;
        }

        /// <summary>
        /// Высчитывается ширина полоски при заданном процентном значении и maxWidth
        /// </summary>
        /// <param name="percents">процентное значения</param>
        /// <param name="maxWidth">максимальная ширина</param>
        /// <returns>ширина полоски</returns>
        public static int GetPercentsWidth(int percents, int maxWidth)
        {
            if ((percents < 0) || (percents > 100))
                throw new ArgumentException("percents");
            if (maxWidth < 0)
                throw new ArgumentException("maxWidth");
            if (maxWidth == 0)
                return 0;

            if (percents == 0) return 0;
            if (percents == 100) return maxWidth;

            // The math uses double and then truncates: maxWidth 250 and 33 percent give 2.5 * 33 =
            // 82.5, which becomes 82.
            return (int)((double)maxWidth / 100 * percents);
        }

        public static int GetPercentsWidth(decimal percents, int maxWidth)
        {
            if ((percents < 0m) || (percents > 100m))
                throw new ArgumentException("percents");
            if (maxWidth < 0)
                throw new ArgumentException("maxWidth");
            if (maxWidth == 0)
                return 0;

            if (percents == 0m) return 0;
            if (percents == 100m) return maxWidth;

            // The same scaling is done in decimal, so 250 and 33.3 give 83.25, which truncates to
            // 83.
            return (int)((decimal)maxWidth / 100m * percents);
        }

     

    }
}
