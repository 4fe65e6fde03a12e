using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using CYDANO.Business.Components.Downloader;
using CYDANO.Business.Components.Downloader.Exceptions;
using CYDANO.Business.Components.Downloader.Helpers;
using CYDANO.Shared.Data.Downloader;
using Xunit;

namespace CYDANO.Tests
{
    public class DownloaderTests
    {
        private readonly string folder = TestMedia.NewFolder();
        private readonly byte[] content = new byte[3 * 1024 * 1024];

        public DownloaderTests()
        {
            // A fixed seed gives the same 3 MB on every run. At the server's 64 KB per write that
            // is 48 writes, enough for several sections and many progress steps.
            new Random(7).NextBytes(content);
        }

        /// <summary>
        /// Holds what one download reported: its result, every percent in the order it arrived, and
        /// a signal set when it ends.
        /// </summary>
        private class Run
        {
            public Downloader Downloader;
            public DownloadingResult Result;
            public readonly List<int?> Percents = new List<int?>();
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
        }

        private static Run Download(Downloader downloader)
        {
            var run = new Run { Downloader = downloader };
            // The lock guards the list against events raised on other threads while the test reads
            // it.
            downloader.ProgressChanged += (sender, progress) => { lock (run.Percents) run.Percents.Add(progress.Percents); };
            TestMedia.Start(() =>
            {
                downloader.RunAsync();
                // after RunAsync, so that the downloader has closed the file when its end is reported here
                downloader.WorkCompleated += (sender, result) => { run.Result = (DownloadingResult)result; run.Done.Set(); };
            });
            return run;
        }

        [Fact]
        public void FileIsDownloadedInSectionsWithProgress()
        {
            // A 5 ms pause before each of the 48 chunks (about 240 ms in all) keeps the transfer
            // slow enough for more than one section to start.
            SiteServer.Instance.Serve("http://files.example.com/sections.flv", content, "video/x-flv").DelayMilliseconds = 5;
            string target = Path.Combine(folder, "sections.flv");

            Run run = Download(new Downloader(1, "http://files.example.com/sections.flv", target, 3));
            TestMedia.Wait(run.Done);

            Assert.True(run.Result.Success);
            Assert.Equal(1, run.Result.TaskId);
            Assert.True(run.Result.SectionsDictionary.Count > 1);
            Assert.Equal(content, File.ReadAllBytes(target));
            // Progress must end at exactly 100 and rise strictly, so a repeated percent also
            // fails.
            Assert.Equal(100, run.Percents[run.Percents.Count - 1]);
            for (int i = 1; i < run.Percents.Count; i++)
                Assert.True(run.Percents[i] > run.Percents[i - 1]);
        }

        [Fact]
        public void ServerWithoutPartialContentIsReadByOneSection()
        {
            // Without ranges the server answers every request with 200 and the whole body, so only
            // one section can serve the file.
            SiteServer.Instance.Serve("http://files.example.com/whole.flv", content, "video/x-flv").SupportsRanges = false;
            string target = Path.Combine(folder, "whole.flv");

            Run run = Download(new Downloader(1, "http://files.example.com/whole.flv", target, 3));
            TestMedia.Wait(run.Done);

            Assert.True(run.Result.Success);
            Assert.Single(run.Result.SectionsDictionary);
            Assert.False(run.Result.ServerSupportsPartialContent);
            Assert.Equal(content, File.ReadAllBytes(target));
        }

        [Fact]
        public void CancelledDownloadIsResumedFromItsResult()
        {
            SiteServer.Resource resource = SiteServer.Instance.Serve("http://files.example.com/resumed.flv", content, "video/x-flv");
            // 50 ms per 64 KB stretches the transfer to about 2.4 s, which leaves time to cancel
            // once 20% is reported.
            resource.DelayMilliseconds = 50;
            string target = Path.Combine(folder, "resumed.flv");
            var midway = new ManualResetEventSlim();

            var downloader = new Downloader(1, "http://files.example.com/resumed.flv", target, 3);
            downloader.ProgressChanged += (sender, progress) => { if (progress.Percents >= 20) midway.Set(); };
            Run run = Download(downloader);
            TestMedia.Wait(midway);
            downloader.CancelAsync();
            TestMedia.Wait(run.Done);

            Assert.False(run.Result.Success);
            Assert.True(run.Result.Cancelled);

            // The second run gets the cancelled result as its last argument and must still produce
            // the file byte for byte.
            resource.DelayMilliseconds = 0;
            Run resumed = Download(new Downloader(1, "http://files.example.com/resumed.flv", target, 3, run.Result));
            TestMedia.Wait(resumed.Done);

            Assert.True(resumed.Result.Success);
            Assert.Equal(content, File.ReadAllBytes(target));
        }

        [Fact]
        public void ExistingTargetAndMissingFileAreErrors()
        {
            string existing = Path.Combine(folder, "existing.flv");
            File.WriteAllText(existing, "downloaded before");
            // The constructor refuses a target that already exists and must leave its text
            // untouched.
            Assert.Throws<DownloaderException>(() => new Downloader(1, "http://files.example.com/whole.flv", existing, 3));
            Assert.Equal("downloaded before", File.ReadAllText(existing));

            // The server answers an unknown url with 404. This must surface as a
            // DownloaderException wrapping a WebException, with Cancelled false.
            Run run = Download(new Downloader(1, "http://files.example.com/missing.flv", Path.Combine(folder, "missing.flv"), 3));
            TestMedia.Wait(run.Done);

            Assert.False(run.Result.Success);
            Assert.False(run.Result.Cancelled);
            Assert.IsType<DownloaderException>(run.Downloader.Exception);
            Assert.IsType<WebException>(run.Downloader.Exception.InnerException);
        }

        private static SectionDownloadingResult RunSection(SectionDownloader section)
        {
            SectionDownloadingResult result = null;
            var done = new ManualResetEventSlim();
            section.WorkCompleated += (sender, workResult) => { result = (SectionDownloadingResult)workResult; done.Set(); };
            TestMedia.Start(section.RunAsync);
            TestMedia.Wait(done);
            return result;
        }

        [Fact]
        public void SectionFailsWhenTheTransferBreaksAndAsksForAStartPast2GiB()
        {
            SiteServer.Resource resource = SiteServer.Instance.Serve("http://files.example.com/broken.flv", content, "video/x-flv");
            resource.Truncated = true;
            string target = Path.Combine(folder, "broken.flv");
            FileProxy.OpenFile(target, true);

            // Truncated closes the connection after half the content (1.5 MB), so this section's
            // read ends early and must fail with an IOException.
            var broken = new SectionDownloader("http://files.example.com/broken.flv", target, 1, 0);
            Assert.False(RunSection(broken).Success);
            Assert.IsAssignableFrom<IOException>(broken.Exception);

            // a resumed section of a large file: the server has no such bytes, but is asked for them
            RunSection(new SectionDownloader("http://files.example.com/broken.flv", target, 2, 3L * 1024 * 1024 * 1024));
            // 3 GiB is 3221225472, which a 32-bit start would wrap. The server answers 416 because
            // the start is past the content, so only the sent header is checked.
            Assert.Equal("bytes=3221225472-", resource.LastRange);
            FileProxy.CloseFile(target);
        }

        /// <summary>
        /// Sections are keyed by Id; a duplicate Id throws from Dictionary.Add.
        /// </summary>
        private static Dictionary<int, DownloadSection> Sections(params DownloadSection[] sections)
        {
            var dictionary = new Dictionary<int, DownloadSection>();
            foreach (DownloadSection section in sections)
                dictionary.Add(section.Id, section);
            return dictionary;
        }

        [Fact]
        public void NextSectionSplitsTheWidestGap()
        {
            long? bytesToFetch;

            // a finished section is continued where it stopped
            Assert.Equal(100, Sections(new DownloadSection(1, 0, 100, false)).GetNextSectionStart(1000, out bytesToFetch));
            Assert.Equal(900, bytesToFetch);

            // a running one keeps the first half of what it has left
            Assert.Equal(550, Sections(new DownloadSection(1, 0, 100, true)).GetNextSectionStart(1000, out bytesToFetch));
            Assert.Equal(450, bytesToFetch);

            // Section 1 covers 0-499 and section 2 has reached 699, leaving 700-999. Section 2
            // keeps 150 of those 300 bytes, so the new section starts at 850 and fetches 150.
            Dictionary<int, DownloadSection> sections = Sections(new DownloadSection(1, 0, 500, false), new DownloadSection(2, 500, 200, true));
            Assert.Equal(850, sections.GetNextSectionStart(1000, out bytesToFetch));
            Assert.Equal(150, bytesToFetch);
            Assert.Equal(2, sections.GetMaxSectionId());
        }

        [Fact]
        public void OverlappingBytesAreCountedOnce()
        {
            // The sections cover 0-599 and 500-699, overlapping by 100 bytes. Counted once that is
            // 700; the plain sum is 600 + 200 = 800.
            Dictionary<int, DownloadSection> sections = Sections(new DownloadSection(1, 0, 600, false), new DownloadSection(2, 500, 200, true));

            Assert.Equal(700, sections.GetBytesDownloadedActual(1000));
            Assert.Equal(800, sections.GetBytesDownloadedTotal());
        }

        [Fact]
        public void SectionEndsAtTheNextSectionOnceThatHasBytes()
        {
            // The second argument is bytes done by that section. Section 1 meets section 2 after
            // 500 bytes: that is undecided (null) while section 2 is empty and complete once it
            // has bytes. Section 2 holds 500-999, so it is complete after 500 bytes.
            Dictionary<int, DownloadSection> sections = Sections(new DownloadSection(1, 0, 0, true), new DownloadSection(2, 500, 0, true));

            Assert.False(DownloaderDictionaryHelper.IsSectionCompleated(1, 499, sections, 1000));
            Assert.Null(DownloaderDictionaryHelper.IsSectionCompleated(1, 500, sections, 1000));
            sections[2].BytesDownloaded = 10;
            Assert.True(DownloaderDictionaryHelper.IsSectionCompleated(1, 500, sections, 1000));
            Assert.False(DownloaderDictionaryHelper.IsSectionCompleated(2, 499, sections, 1000));
            Assert.True(DownloaderDictionaryHelper.IsSectionCompleated(2, 500, sections, 1000));
        }
    }
}
