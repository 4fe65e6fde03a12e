/*
 * Formats a bytes-per-second figure with 1024-based units and one decimal; for example, 1536 gives
 * "1.5 KB/sec" under a culture that uses a dot.
 */
namespace CYDANO.Business.Components.Downloader.Helpers
{
	public class StringHelper
	{
		public static string SpeedToString(int speed)
		{
			if (speed < 1024)
			{
				return string.Format("{0} bytes/sec", speed);
			}
			else if (speed < 1048576)
			{
				return string.Format("{0} KB/sec", (speed / 1024f).ToString("0.0"));
			}
			else
			{
				return string.Format("{0} MB/sec", (speed / 1048576f).ToString("0.0"));
			}
		}
	}
}
