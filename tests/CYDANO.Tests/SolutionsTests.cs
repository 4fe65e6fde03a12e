using System;
using CYDANO.Business.Components.MovieFinder.Solutions;
using CYDANO.Shared.Data.MovieFinder;
using Xunit;

namespace CYDANO.Tests
{
    /// <summary>
    /// Each case feeds a page, or feeds pages to SiteServer, and checks the Movie a solution builds
    /// from them. The case also checks that input lacking the key field gives null.
    /// </summary>
    public class SolutionsTests
    {
        public SolutionsTests()
        {
            // the proxy must be in place before the solutions make their requests
            Assert.NotNull(SiteServer.Instance);
        }

        /// <summary>
        /// Checking for null first makes a missing movie fail here, not as a NullReferenceException
        /// on the field checks below.
        /// </summary>
        private static void AssertMovie(Movie movie, string movieUrl, string name, string description)
        {
            Assert.NotNull(movie);
            Assert.Equal(movieUrl, movie.MovieUrl);
            Assert.Equal(name, movie.Name);
            Assert.Equal(description, movie.Description);
        }

        [Fact]
        public void BreakJoinsFileNamePathAndIconVersion()
        {
            const string page = "<html><head><title>Funny Fall Video</title>\n" +
                "<meta name=\"description\" content=\"A &quot;funny&quot; fall, it&#39;s <a href='/x'>caf&eacute;</a> time\" />\n" +
                "<script>var sGlobalFileName='http://media1.break.com/dnet/media/2010/3/funny_fall';\n" +
                "var videoPath = sGlobalFileName + '.flv';\n" +
                "flashVars.icon = \"7bc3a1\";</script></head></html>";

            // The url is sGlobalFileName + ".flv" + "?" + icon. The name drops the title's
            // trailing " Video". The description has entities decoded, the link tag stripped and
            // "caf&eacute;" reduced to plain "cafe".
            AssertMovie(new BreakSolution().GetMovie("http://www.break.com/index/funny-fall.html", page),
                "http://media1.break.com/dnet/media/2010/3/funny_fall.flv?7bc3a1",
                "Funny Fall",
                "A \"funny\" fall, it's cafe time");
            // A page without sGlobalFileName gives no movie.
            Assert.Null(new BreakSolution().GetMovie("http://www.break.com/index/funny-fall.html", "<html><title>Break</title></html>"));
        }

        [Fact]
        public void CollegeHumorReadsTheMoogaloopVideo()
        {
            // The page is empty; the id 7300101 comes from "video:7300101" in the url and picks
            // this moogaloop feed.
            SiteServer.Instance.Serve("http://www.collegehumor.com/moogaloop/video:7300101",
                "<videos><video><file>http://media.collegehumor.example/ch_7300101.flv</file>" +
                "<caption>It%27s  a <b>great</b> clip</caption></video></videos>");

            // The caption "It%27s  a <b>great</b> clip" becomes "It's a great clip": %27 is
            // unescaped, the tag is stripped and the double space is collapsed. The feed has no
            // description, so it reads "unknown".
            AssertMovie(new CollegeHumorSolution().GetMovie("http://www.collegehumor.com/video:7300101", string.Empty),
                "http://media.collegehumor.example/ch_7300101.flv", "It's a great clip", "unknown");
            // A url with no "video:" id gives no movie.
            Assert.Null(new CollegeHumorSolution().GetMovie("http://www.collegehumor.com/videos/funny", string.Empty));
        }

        [Fact]
        public void CrackleFindsTheIdThroughThePlaylistAndReadsTheVideoDetails()
        {
            // The playlist id 7302 is the page's fpl value; the playlist only yields the full id
            // 7302101 through the file name of its tn image.
            SiteServer.Instance.Serve("http://crackle.com/app/Playlist.ashx?id=7302",
                "<?xml version=\"1.0\"?><pl tn=\"http://images.crackle.example/2/7302101_tn.jpg\" />");
            SiteServer.Instance.Serve("http://crackle.com/App/VidDetails.ashx?flags=-1&id=7302101",
                "<?xml version=\"1.0\"?><v m=\"4\" p=\"1/73/0/2101/7302101_\" t=\"Crackle Clip\" d=\"Short film\" />");

            // The url joins the p path with "c400.flv" on the media05 host: "1/73/0/2101/7302101_"
            // becomes ".../7302101_c400.flv".
            AssertMovie(new CrackleSolution().GetMovie("http://crackle.com/c/Shorts/Clip", "<embed src=\"player.swf?fpl=7302&amp;x=1\">"),
                "http://media05.crackle.com/1/73/0/2101/7302101_c400.flv", "Crackle Clip", "Short film");
            Assert.Null(new CrackleSolution().GetMovie("http://crackle.com/c/Shorts/Clip", "<html></html>"));
        }

        [Fact]
        public void DailyMotionPicksTheWidestVideo()
        {
            // The video variable holds escaped "path@@codec" entries joined by "||". The 848-wide
            // entry beats the 320- and 80-wide ones, and its path is put after the page's host.
            const string page = "<html><title>Dailymotion - It%27s  my clip - a video</title>\n" +
                "so.addVariable(\"video\", \"%2Fcdn%2FFLV-320x240%2Fvideo%2Fx73a.flv%40%40spark%7C%7C" +
                "%2Fcdn%2FH264-848x480%2Fvideo%2Fx73a.mp4%40%40h264%7C%7C%2Fcdn%2Fspark-80x60%2Fvideo%2Fx73a.flv\");</html>";

            // The name loses "Dailymotion - " and " - a video", and the description repeats it.
            AssertMovie(new DailyMotionSolution().GetMovie("http://www.dailymotion.com/video/x73a", page),
                "http://www.dailymotion.com/cdn/H264-848x480/video/x73a.mp4", "It's my clip", "It's my clip");
            Assert.Null(new DailyMotionSolution().GetMovie("http://www.dailymotion.com/video/x73a", "<html><title>Dailymotion</title></html>"));
        }

        [Fact]
        public void GoogleVideoReadsTheDocInfo()
        {
            // The docinfo query is escaped JSON holding the docid from the watch url and fixed
            // lengths for the title and the description.
            SiteServer.Instance.Serve("http://video.google.com/docinfo?" +
                "%7B%22docid%22%3A%22-7304101%22%2C%22hl%22%3A%22en%22%2C%22title_len%22%3A128%2C%22desc_len%22%3A1024%7D",
                "{\"success\":true,\"Title\":\"Google Clip\",\"Description\":\"About the clip\"," +
                "\"URL\":\"http://vp.video.google.example/videodownload?videoUrl=http%3A%2F%2Fv1.google.example%2Fclip.flv%3Fid%3D7304\\u0026begin=0\"}");

            AssertMovie(new GoogleVideoSolution().GetMovie("http://video.google.com/videoplay?docid=-7304101&hl=en", string.Empty),
                "http://v1.google.example/clip.flv?id=7304", "Google Clip", "About the clip");
            // A watch url without docid gives no movie.
            Assert.Null(new GoogleVideoSolution().GetMovie("http://video.google.com/videoplay?hl=en", string.Empty));
        }

        [Fact]
        public void IanandReadsTheFlvFileTitleAndMessage()
        {
            const string page = "<html><title>\n  Ianand Song \n</title><embed flashvars=\"autostart=true&File=http://ianand.example/v/song.flv&x=1\">" +
                "<span id=\"lblmessage\">A fine song </span></html>";

            // The title is trimmed of its newlines and spaces, and the url is the File value of
            // the flash vars. The description is the trimmed lblmessage span.
            AssertMovie(new IanandSolution().GetMovie("http://www.ianand.tv/song", page, true),
                "http://ianand.example/v/song.flv", "Ianand Song", "A fine song");
            Assert.Null(new IanandSolution().GetMovie("http://www.ianand.tv/song", "<html><title>Ianand</title></html>", false));
            // A page embedding a youtube player is refused with NotSupportedException, not
            // answered with null.
            Assert.Throws<NotSupportedException>(() => new IanandSolution().GetMovie("http://www.ianand.tv/song",
                "<param name=\"movie\" value=\"http://www.youtube.com/v/abc7305\">", false));
        }

        [Fact]
        public void MegaVideoDecryptsTheFileId()
        {
            const string page = "flashvars.un = \"0123456789abcdef0123456789abcdef\";\n" +
                "flashvars.k1 = \"73061\";\nflashvars.k2 = \"24680\";\nflashvars.s = \"306\";\n" +
                "flashvars.title = \"Mega+%27clip%27\";\nflashvars.description = \"A++mega+<b>clip</b>\";";

            // The server number 306 comes from s. The 32 hex digits depend on un, k1 and k2, so
            // only their shape is checked.
            Movie movie = new MegaVideoSolution().GetMovie("http://www.megavideo.com/?v=MV7306AB", page);
            Assert.NotNull(movie);
            Assert.Matches("^http://www306\\.megavideo\\.com/files/[0-9a-f]{32}/$", movie.MovieUrl);
            // In title and description "+" becomes a space, "%27" a quote and tags go away.
            // "A++mega" shows that doubled spaces are collapsed.
            Assert.Equal("Mega 'clip'", movie.Name);
            Assert.Equal("A mega clip", movie.Description);
            Assert.Null(new MegaVideoSolution().GetMovie("http://www.megavideo.com/?v=MV7306AB", "<html></html>"));
        }

        [Fact]
        public void MetacafeReadsTheMediaDataOfTheFlashVars()
        {
            // The flashvars value is url-escaped. Inside it, mediaData is JSON with escaped
            // slashes, and the description is escaped twice ("%2527" ends as "'").
            const string page = "<object><param name=\"allowFullScreen\" value=\"true\" /><param name=\"flashvars\" value=\"" +
                "title=Metacafe%20Clip&description=It%2527s%20fun&mediaData=%7B%22mediaURL%22%3A%22http%3A%5C%2F%5C%2Fv.mc.example" +
                "%5C%2F7307.flv%22%2C%22key%22%3A%22gda7307%22%7D&autoPlay=1\" /></object>";

            // The mediaData key is appended as the __gda__ query parameter.
            AssertMovie(new MetacafeSolution().GetMovie("http://www.metacafe.com/watch/7307/clip/", page),
                "http://v.mc.example/7307.flv?__gda__=gda7307", "Metacafe Clip", "It's fun");
            // without the flash vars it still gives a movie, with no url
            AssertMovie(new MetacafeSolution().GetMovie("http://www.metacafe.com/watch/7307/clip/", "<html></html>"),
                null, "Unknown", "Unknown");
        }

        [Fact]
        public void MySpaceReadsTheVideoRss()
        {
            // The videoid of the url picks the feed. The media:content url wins over the RTMPE
            // one, and the description repeats the name.
            SiteServer.Instance.Serve("http://vids.myspace.com/services/rss.ashx?cb=&type=video&videoID=7308101",
                "<rss xmlns:media=\"http://search.yahoo.com/mrss/\" xmlns:myspace=\"http://myspace.example/ns\"><channel><item>" +
                "<title>My%27s  Space</title><media:content url=\"http://content.myspace.example/7308101.flv\" />" +
                "<myspace:RTMPE url=\"rtmpe://stream.myspace.example/7308101\" /></item></channel></rss>");

            AssertMovie(new MySpaceSolution().GetMovie("http://vids.myspace.com/index.cfm?fuseaction=vids.individual&videoid=7308101",
                    "<script src=\"http://vids.myspace.com/services/player.js\"></script>"),
                "http://content.myspace.example/7308101.flv", "My's Space", "My's Space");
            // A url without videoid gives no movie.
            Assert.Null(new MySpaceSolution().GetMovie("http://vids.myspace.com/index.cfm?fuseaction=vids", string.Empty));

            // an item without a title still gives its movie
            SiteServer.Instance.Serve("http://mediaservices.myspace.com/services/rss.ashx?cb=&type=video&videoID=7308102",
                "<rss xmlns:media=\"http://search.yahoo.com/mrss/\"><channel><item><media:content url=\"http://content.myspace.example/7308102.flv\" /></item></channel></rss>");
            // The page names no player script here, and this feed is served on the mediaservices
            // host.
            AssertMovie(new MySpaceSolution().GetMovie("http://vids.myspace.com/index.cfm?fuseaction=vids.individual&videoid=7308102", string.Empty),
                "http://content.myspace.example/7308102.flv", string.Empty, string.Empty);
        }

        [Fact]
        public void RedTubeUnescapesTheHashLink()
        {
            // The hashlink value is unescaped to give the url, and the name comes from the
            // videoTitle heading.
            const string page = "<h1 class=\"videoTitle\">Red Clip</h1><script>so.addParam(\"flashvars\"," +
                "\"id=7309&hashlink=http%3A%2F%2Fdl.redtube.example%2F_videos_7309%2F0007309.flv%3Fs%3D1&autostart=true\");</script>";

            AssertMovie(new RedTubeSolution().GetMovie("http://www.redtube.com/7309", page),
                "http://dl.redtube.example/_videos_7309/0007309.flv?s=1", "Red Clip", "Red Clip");
            // Without the flash vars there is no movie, even though the title is there.
            Assert.Null(new RedTubeSolution().GetMovie("http://www.redtube.com/7309", "<h1 class=\"videoTitle\">Red Clip</h1>"));
        }

        [Fact]
        public void SpikeReadsTheMediaGenAndTheConfiguration()
        {
            // The ifilmId of the embed picks both the mediagen and the configuration feed.
            SiteServer.Instance.Serve("http://www.spike.com/ui/xml/mediaplayer/mediagen.groovy?videoId=7310101",
                "<package><video><item><rendition><src>rtmp://cp.spike.example/7310101.flv</src></rendition></item></video></package>");
            SiteServer.Instance.Serve("http://www.spike.com/ui/xml/mediaplayer/config.groovy?ifilmId=7310101",
                "<configuration><gui><share><embed><title>Spike Clip</title></embed></share></gui></configuration>");

            // The url is the rendition src and the name is the embed title of the configuration.
            // There is no description, so it reads "unknown".
            AssertMovie(new SpikeSolution().GetMovie("http://www.spike.com/video/clip/7310101", "<embed src=\"player.swf?ifilmId=7310101\">"),
                "rtmp://cp.spike.example/7310101.flv", "Spike Clip", "unknown");
            Assert.Null(new SpikeSolution().GetMovie("http://www.spike.com/video/clip/7310101", "<html></html>"));
        }

        [Fact]
        public void StreetFireReadsThePlayerData()
        {
            const string url = "http://www.streetfire.net/video/clip_7311.htm?from=home&list=1";
            // The playerinfo query is an escaped object literal. It carries the video id from the
            // flash vars and the full page url twice, as conurl and condomain.
            SiteServer.Instance.Serve("http://videos.streetfire.net/handlers/SFAsysPlayer_GetData.ashx?playerinfo=" +
                "%7B%20id:%27null%27,%20mode:%27stdvideo_from_id%27,%20note:%27true%27,%20pno:%27-1%27,%20cfg:%274482%27," +
                "%20playlistid:%27-1%27,%20video:%27sf7311%27,%20album:%27null%27,%20photo:%27null%27,%20overlay:%27null%27," +
                "%20conurl:%27" + Uri.EscapeDataString(url) + "%27,%20condomain:%27" + Uri.EscapeDataString(url) + "%27,%20watchedlist:%27%27%20%7D",
                "<rss xmlns:media=\"http://search.yahoo.com/mrss/\" xmlns:sf=\"http://streetfire.example/ns\"><channel><item>" +
                "<title>Cars & Bikes</title><sf:mediapath>http://video.streetfire.net/7311.flv</sf:mediapath>" +
                "<media:title>Cars%2C  bikes</media:title><media:description>Fast\r\nones</media:description></item></channel></rss>");

            // The host of the mediapath becomes video.sfstatic.com. The name comes from
            // media:title, not from title, and the description's line break becomes a space.
            AssertMovie(new StreetFireSolution().GetMovie(url, "<embed flashvars=\"video=sf7311&autoplay=1\">"),
                "http://video.sfstatic.com/7311.flv", "Cars, bikes", "Fast ones");
            Assert.Null(new StreetFireSolution().GetMovie(url, "<html></html>"));
        }

        [Fact]
        public void TangleReadsTheXmlOfTheViewKey()
        {
            // The vkey and cc parameters are the page's viewkey and cacheToken.
            SiteServer.Instance.Serve("http://xml.tangle.com/xml/xml_v4.php?vkey=tg7312&cc=cc7312",
                "<data><video><flv>flv/7312.flv</flv><title>Tangle%27s  clip</title></video></data>");

            // The relative flv path gets the video.tangle.com host. With no description in the
            // feed, it reads "unknown".
            AssertMovie(new TangleSolution().GetMovie("http://www.tangle.com/view_video?viewkey=tg7312", "{viewkey:\"tg7312\", cacheToken:\"cc7312\"}"),
                "http://video.tangle.com/flv/7312.flv", "Tangle's clip", "unknown");
            // a page with only the flash vars' file: the name stands for the missing description
            AssertMovie(new TangleSolution().GetMovie("http://www.tangle.com/view_video?viewkey=tg7312b",
                    "<title>Fallback clip - tangle.com</title><embed flashvars=\"id=1&file=http://video.tangle.example/7312b.flv&autostart=1\">"),
                "http://video.tangle.example/7312b.flv", "Fallback clip", "Fallback clip");
            Assert.Null(new TangleSolution().GetMovie("http://www.tangle.com/view_video?viewkey=tg7312", "<html></html>"));
        }

        [Fact]
        public void VimeoBuildsThePlayUrlFromTheSignature()
        {
            // The play url is built from the clip id, the request signature and its expiry time.
            SiteServer.Instance.Serve("http://vimeo.com/moogaloop/load/clip:7313101/local/",
                "<xml><request_signature>sig7313</request_signature><request_signature_expires>1290000000</request_signature_expires>" +
                "<video><caption>Vimeo Clip</caption><isHD>1</isHD></video></xml>");

            // With true the quality is hd.
            AssertMovie(new VimeoSolution().GetMovie("http://vimeo.com/7313101", string.Empty, true),
                "http://vimeo.com/moogaloop/play/clip:7313101/sig7313/1290000000/?q=hd&type=local&embed_location=", "Vimeo Clip", "Vimeo Clip");
            Assert.EndsWith("?q=sd&type=local&embed_location=", new VimeoSolution().GetMovie("http://www.vimeo.com/7313101", string.Empty, false).MovieUrl);
            // A url that is not a clip number gives no movie.
            Assert.Null(new VimeoSolution().GetMovie("http://vimeo.com/channels/staffpicks", string.Empty, true));
        }

        [Fact]
        public void XTubePostsTheIdsAndReadsTheFileName()
        {
            // The returned resource records the posted bodies for the check below.
            SiteServer.Resource finder = SiteServer.Instance.Serve("http://video2.xtube.com/find_video.php", "&filename=/videos/7314.flv&status=1");
            const string page = "so_s.addVariable(\"user_id\", \"user7314\");\nso_s.addVariable(\"clip_id\", \"clip7314\");\n" +
                "so_s.addVariable(\"video_id\", \"vid7314\");\nso_s.addVariable(\"swfURL\", \"http://cdn.xtube.example\");";

            // The filename answered by find_video.php is appended to swfURL. The page has no
            // title, so name and description read "unknown".
            AssertMovie(new XTubeSolution().GetMovie("http://www.xtube.com/watch.php?v=vid7314", page),
                "http://cdn.xtube.example/videos/7314.flv", "unknown", "unknown");
            // The ids are posted in the order user, clip, video.
            Assert.Contains("user_id=user7314&clip_id=clip7314&video_id=vid7314", finder.RequestBodies);
            Assert.Null(new XTubeSolution().GetMovie("http://www.xtube.com/watch.php?v=vid7314", "<html></html>"));
        }

        [Fact]
        public void XVideosUnescapesTheFlvUrl()
        {
            // The flash vars are split on "&amp;", and flv_url is unescaped to give the url.
            const string page = "<title>X Clip - XVIDEOS.COM</title><embed flashvars=\"id_video=7315&amp;" +
                "flv_url=http%3A%2F%2Fxv.example%2Fvideos%2F7315.flv%3Fe%3D1&amp;url_bigthumb=http://img.example/7315.jpg\">";

            // The name drops " - XVIDEOS.COM" and the description repeats it.
            AssertMovie(new XVideosSolution().GetMovie("http://www.xvideos.com/video7315", page),
                "http://xv.example/videos/7315.flv?e=1", "X Clip", "X Clip");
            Assert.Null(new XVideosSolution().GetMovie("http://www.xvideos.com/video7315", "<title>X Clip - XVIDEOS.COM</title>"));
        }

        [Fact]
        public void YouPornTakesTheLastLocationThatIsNoAd()
        {
            // The first location is skipped for its ads.youporn.com host, and "&amp;" in the
            // chosen one is decoded.
            SiteServer.Instance.Serve("http://download.youporn.example/7316/playlist.xspf",
                "<playlist><trackList><track><location>http://ads.youporn.com/ad.flv</location></track>" +
                "<track><location>http://videos.youporn.example/7316.flv?a=1&amp;b=2</location></track></trackList></playlist>");
            const string page = "<meta name=\"description\" content=\"Hot &quot;clip&quot;. Watch Free Porn Videos\" />\n" +
                "so.addVariable('file', encodeURIComponent('http://download.youporn.example/7316/playlist.xspf'));";

            // The playlist url is taken out of the encodeURIComponent call. The name is the
            // description up to its first ". ", with entities decoded in both.
            AssertMovie(new YouPornSolution().GetMovie("http://www.youporn.com/watch/7316/", page),
                "http://videos.youporn.example/7316.flv?a=1&b=2", "Hot \"clip\"", "Hot \"clip\". Watch Free Porn Videos");
            Assert.Null(new YouPornSolution().GetMovie("http://www.youporn.com/watch/7316/", "<html></html>"));
        }

        [Fact]
        public void YoutubeFromMetacafeTurnsTheYtIdIntoAWatchUrl()
        {
            var solution = new YoutubeFromMetacafeSolution();

            Assert.Equal("http://www.youtube.com/watch?v=aB7317cD", solution.GetYouTubeUrl("http://www.metacafe.com/watch/yt-aB7317cD/clip/"));
            // A url with no "yt-" id gives an empty string, not null.
            Assert.Equal(string.Empty, solution.GetYouTubeUrl("http://www.metacafe.com/watch/7317/clip/"));
        }
    }
}
