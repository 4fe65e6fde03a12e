using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CYDANO.Business.ConsoleWrappers.FFMpegWrapper;
using CYDANO.Business.ConsoleWrappers.FFMpegWrapper.Exceptions;
using CYDANO.Business.Helpers;
using CYDANO.Shared.Data.Gui;
using CYDANO.Shared.Data.MovieFinder.Enums;
using MediaLibrary.AVLib;
using Xunit;

namespace CYDANO.Tests
{
    public class MediaInfoTests
    {
        private readonly string folder = TestMedia.NewFolder();

        [Fact]
        public void InfoNamesTheFormatDurationAndEachStream()
        {
            string movie = TestMedia.MakeMovie(folder, "movie.mp4", 3);

            var context = new AVLibContext(movie);
            // The context is closed only after the info string is built from its format context.
            string info = MediaInfoHelper.InfoToString(MediaInfoHelper.GetInfo(context.GetFormatContext()));
            context.Close();

            Assert.Contains("Format name: QuickTime / MOV", info);
            Assert.Contains("Duration: 00:00:03", info);
            Assert.Contains("Number of streams: 2", info);
            Assert.Contains("Codec name: h264", info);
            Assert.Contains("Codec type: Video", info);
            Assert.Contains("Width: 320", info);
            Assert.Contains("Height: 240", info);
            Assert.Contains("Pixel format: yuv420p", info);
            Assert.Contains("Codec name: aac", info);
            Assert.Contains("Codec type: Audio", info);
            Assert.Contains("Sample rate: 44100 Hz", info);
            Assert.Contains("Channels: 1", info);
        }

        [Fact]
        public void SizesRatesAndTimesAreShownInTheirUnits()
        {
            // Sizes divide by 1024 and bitrates by 1000, so 1024 bytes and 1000 bit/s both read as
            // 1. Speed is in bytes per second: 1000000 / 1024 = 976.56, shown as 976.6.
            Assert.Equal("1 KB", StringHelper.SizeToString(1024));
            Assert.Equal("1 KBit/s", StringHelper.BitrateToString(1000));
            // 567 ms shows as .56: hundredths, cut rather than rounded.
            Assert.Equal("1.02:03:04.56", StringHelper.TimeSpanToString(new TimeSpan(1, 2, 3, 4, 567)));
            Assert.Equal("976.6 KB/sec", CYDANO.Business.Components.Downloader.Helpers.StringHelper.SpeedToString(1000000));
        }

        [Fact]
        public void InfoOfAWebItemNamesItsService()
        {
            var item = new MainGridViewItem { Url = "http://www.youtube.com/watch?v=abc", SolutionId = MovieFinderSolutionId.Youtube };

            string info = MediaInfoHelper.InfoToString(MediaInfoHelper.GetInfo(item));

            Assert.Contains("Url: http://www.youtube.com/watch?v=abc", info);
            Assert.Contains("Service name: Youtube", info);
        }

        [Fact]
        public void DumpWritesALineForEachPacket()
        {
            string movie = TestMedia.MakeMovie(folder, "movie.mp4", 2);
            string dump = Path.Combine(folder, "dump.txt");

            MediaInfoHelper.DumpPackets(movie, dump);

            string[] lines = File.ReadAllLines(dump);
            // Every packet ffprobe counts must have one line of its type, and no line of any other
            // kind may appear.
            Assert.Equal(CountPackets(movie, "v"), lines.Count(line => line.StartsWith("type=video, ")));
            Assert.Equal(CountPackets(movie, "a"), lines.Count(line => line.StartsWith("type=audio, ")));
            Assert.Equal(lines.Length, lines.Count(line => line.StartsWith("type=video, ") || line.StartsWith("type=audio, ")));

            // a dump that can't be written leaves the movie closed
            Assert.Throws<DirectoryNotFoundException>(() => MediaInfoHelper.DumpPackets(movie, Path.Combine(folder, "missing", "dump.txt")));
            // On Linux each open descriptor of the process is a link under /proc/self/fd. None of
            // them may point at the movie once the dump has thrown.
            Assert.DoesNotContain(movie, new DirectoryInfo("/proc/self/fd").GetFiles().Select(descriptor => descriptor.LinkTarget));
        }

        private static int CountPackets(string movie, string stream)
        {
            // ffprobe must be on the PATH. It prints only the packet count of the chosen stream
            // ("v" or "a"); csv=p=0 drops the section name.
            var process = Process.Start(new ProcessStartInfo("ffprobe", string.Format(
                "-v error -select_streams {0} -count_packets -show_entries stream=nb_read_packets -of csv=p=0 \"{1}\"", stream, movie))
            {
                RedirectStandardOutput = true
            });
            string count = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return int.Parse(count.Trim());
        }

        [Fact]
        public void ValidationTellsMediaFromMissingAndOtherFiles()
        {
            string movie = TestMedia.MakeMovie(folder, "movie.mp4", 3);
            string text = Path.Combine(folder, "page.mp4");
            File.WriteAllText(text, "<html>not a movie</html>");
            string format = null, length = null;

            Assert.Equal(ValidationHelper.ValidationMediaResult.Ok, ValidationHelper.ValidateMediaFile(movie, ref format, ref length));
            Assert.Equal("MP4", format);
            Assert.Equal("00:00:03", length);
            Assert.Equal(ValidationHelper.ValidationMediaResult.FileNotFound, ValidationHelper.ValidateMediaFile(Path.Combine(folder, "missing.mp4"), ref format, ref length));
            // The .mp4 name doesn't help: the HTML content alone makes the file refused.
            Assert.Equal(ValidationHelper.ValidationMediaResult.IncorrectMediaFile, ValidationHelper.ValidateMediaFile(text, ref format, ref length));

            Assert.True(ValidationHelper.ValidateUrl("http://www.youtube.com/watch?v=abc"));
            Assert.False(ValidationHelper.ValidateUrl("watch?v=abc"));
        }

        [Fact]
        public void ScreenshotIsReportedWhenTheImageIsWritten()
        {
            string movie = TestMedia.MakeMovie(folder, "movie.mp4", 2);
            string image = Path.Combine(folder, "shot.jpg");
            var done = new ManualResetEventSlim();

            var wrapper = new FFMpegWrapper(string.Format("-i \"{0}\" -ss 1 -vframes 1 -f image2 \"{1}\"", movie, image), -1) { GettingScreenshot = true };
            wrapper.ScreenshotDone += (sender, e) => done.Set();
            wrapper.RunAsync();

            // Only ScreenshotDone ends this wait, so the size check proves the image exists by the
            // time it is reported.
            TestMedia.Wait(done);
            Assert.True(new FileInfo(image).Length > 0);

            // a missing source whose path names a video is an error, not a screenshot
            var failing = new FFMpegWrapper(string.Format("-i \"{0}\" -ss 1 -vframes 1 -f image2 \"{1}\"", Path.Combine(folder, "video", "missing.mp4"), image), -1) { GettingScreenshot = true };
            bool shot = false;
            var ended = new ManualResetEventSlim();
            failing.ScreenshotDone += (sender, e) => shot = true;
            // WorkCompleated ends this wait, because ScreenshotDone must not fire for this run.
            failing.WorkCompleated += (sender, result) => ended.Set();
            failing.RunAsync();
            TestMedia.Wait(ended);
            Assert.False(shot);
            Assert.IsType<FFMpegShellFileNotFoundException>(failing.Exception);
        }
    }
}
