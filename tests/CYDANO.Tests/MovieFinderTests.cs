using CYDANO.Business.Components.MovieFinder;
using CYDANO.Shared.Data.MovieFinder;
using CYDANO.Shared.Data.MovieFinder.Enums;
using Xunit;

namespace CYDANO.Tests
{
    public class MovieFinderTests
    {
        private const string MovieHost = "http://v1.lscache.youtube.com/videoplayback";

        /// <summary>A watch page whose player config lists a movie url for each of the given formats</summary>
        public static string ServeWatchPage(string videoId, params string[] formats)
        {
            var maps = new string[formats.Length];
            for (int i = 0; i < formats.Length; i++)
                maps[i] = string.Format(@"{0}|http:\/\/v1.lscache.youtube.com\/videoplayback?id={1}\u0026itag={0}", formats[i], videoId);

            string url = "http://www.youtube.com/watch?v=" + videoId;
            // The title and description are entity-escaped twice and hold double spaces. The
            // finder must turn them into the plain single-spaced text the tests assert.
            SiteServer.Instance.Serve(url, "<html><head>" +
                "<meta name=\"title\" content=\"A &amp;quot;test&amp;quot;  movie\">" +
                "<meta name=\"description\" content=\"Made&lt;br&gt;by  lavfi &amp;amp; ffmpeg\">" +
                "</head><body><script>var swfConfig = {\"args\": {\"video_id\": \"" + videoId + "\", \"t\": \"tok\", \"fmt_url_map\": \"" +
                string.Join(",", maps) + "\"}};</script></body></html>");
            return url;
        }

        /// <summary>
        /// This is the url the finder must pick, with "&amp;" unescaped.
        /// </summary>
        public static string MovieUrl(string videoId, string format)
        {
            return string.Format("{0}?id={1}&itag={2}", MovieHost, videoId, format);
        }

        [Fact]
        public void YoutubePageGivesTheMovieOfTheRequestedQuality()
        {
            string url = ServeWatchPage("finder1", "37", "22", "35", "34", "18", "5");
            // Only this format is served, because the probe requested by true fetches it and must
            // report its type and length.
            SiteServer.Instance.Serve(MovieUrl("finder1", "34"), new byte[1234], "video/x-flv");

            Assert.Equal(MovieFinderSolutionId.Youtube, MovieFinder.GetSolutionIdByUrl(url));
            Assert.Equal(MovieFinderSolutionId.UndefinedSlutionId, MovieFinder.GetSolutionIdByUrl("http://vimeo.com/123"));
            Assert.Equal("Youtube", MovieFinder.GetSolutionName(MovieFinderSolutionId.Youtube));
            // An unsupported site gives null rather than an exception.
            Assert.Null(MovieFinder.GetMovie("http://vimeo.com/123", true));

            Movie movie = MovieFinder.GetMovie(url, true);
            Assert.Equal(MovieUrl("finder1", "34"), movie.MovieUrl);
            Assert.Equal("A \"test\" movie", movie.Name);
            Assert.Equal("Made by lavfi & ffmpeg", movie.Description);
            Assert.Equal(MovieFinderSolutionId.Youtube, movie.SolutionId);
            Assert.Equal(MovieQuality.MovieQualityType.LowQuality, movie.Quality.Quality);
            Assert.Equal("video/x-flv", movie.MovieUrlProbe.ContentType);
            Assert.Equal(1234, movie.MovieUrlProbe.ContentLength);
        }

        [Theory]
        [InlineData(MovieQuality.MovieQualityType.MaximumQuality, "37")]
        [InlineData(MovieQuality.MovieQualityType.HighQuality, "35")]
        [InlineData(MovieQuality.MovieQualityType.MediumQuality, "34")]
        [InlineData(MovieQuality.MovieQualityType.LowQuality, "5")]
        public void EachQualityPrefersItsFormat(MovieQuality.MovieQualityType quality, string format)
        {
            // All six formats are offered so each quality can find its own. false skips the probe,
            // so MovieUrlProbe stays null.
            string url = ServeWatchPage("finder2", "37", "22", "35", "34", "18", "5");

            Movie movie = MovieFinder.GetMovie(url, new MovieQuality(quality), false);

            Assert.Equal(MovieUrl("finder2", format), movie.MovieUrl);
            Assert.Null(movie.MovieUrlProbe);
        }

        [Fact]
        public void PageWithoutMapsTakesTheVideoInfo()
        {
            string url = "http://www.youtube.com/watch?v=finder3";
            SiteServer.Instance.Serve(url, "<html><head><title>YouTube</title></head></html>");
            // With no map on the page the finder reads get_video_info, whose fields are
            // url-encoded; the title mixes "+" and %20 for spaces. With no description there,
            // "Unknown" is used.
            SiteServer.Instance.Serve("http://www.youtube.com/get_video_info?&video_id=finder3",
                "status=ok&fmt_url_map=18%7Chttp%3A%2F%2Fv1.lscache.youtube.com%2Fvideoplayback%3Fid%3Dfinder3%26itag%3D18&token=tok&title=From+the%20info");

            Movie movie = MovieFinder.GetMovie(url, false);

            Assert.Equal(MovieUrl("finder3", "18"), movie.MovieUrl);
            Assert.Equal("From the info", movie.Name);
            Assert.Equal("Unknown", movie.Description);

            // a partner page whose media info can't be had falls back to the old page's flash vars
            url = "http://www.youtube.com/watch?v=finder4";
            SiteServer.Instance.Serve(url, "<script>var swfConfig = {\"args\": {\"partnerid\": \"2\", \"mediaid\": \"espn4\"}};</script>" +
                "<embed src=\"watch_fullscreen?fs=1&video_id=finder4&t=tok&hl=en';\">");
            // The flash vars come back with t moved to the end and the trailing "';" dropped.
            Assert.Equal("http://youtube.com/get_video?fs=1&video_id=finder4&hl=en&t=tok", MovieFinder.GetMovie(url, false).MovieUrl);
        }
    }
}
