/*
 * Turns an address containing a "yt-" segment into a watch URL for the same video ID. It returns
 * an empty string, not null, when no such segment is present.
 */
using System.Text.RegularExpressions;

namespace CYDANO.Business.Components.MovieFinder.Solutions
{
    public class YoutubeFromMetacafeSolution
    {
        public string GetYouTubeUrl(string metacafeUrl)
        {
            // The shortest text between "yt-" and the next "/" is taken, so
            // ".../watch/yt-abc123/title/" yields "abc123". An address with no slash after the ID
            // does not match.
            var regex = new Regex(@"yt-(.+?)/");
            var match = regex.Match(metacafeUrl);

            if (match.Success)
            {
                return "http://www.youtube.com/watch?v=" + match.Groups[1].Value;
            }

            return "";
        }
    }
}
