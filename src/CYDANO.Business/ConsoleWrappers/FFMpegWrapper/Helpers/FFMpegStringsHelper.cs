/*
 * Converts captured progress seconds and two-digit hundredths into hundredths of a second, so "12"
 * and "34" give 1234.
 */
namespace CYDANO.Business.ConsoleWrappers.FFMpegWrapper.Helpers
{
    public class FFMpegStringsHelper
    {


        public static long ParseProgressDuration(string[] args)
        {
            if (args[1] == "10000000000")
                return 0;

            return (long.Parse(args[1])) * 100 + long.Parse(args[2]);
        }
    }
}
