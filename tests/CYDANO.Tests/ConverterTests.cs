using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CYDANO.Business.Components.Converter;
using CYDANO.Business.Helpers;
using CYDANO.Shared.Converters;
using CYDANO.Shared.Data.Gui;
using CYDANO.Shared.Delegates.Callbacks;
using CYDANO.Shared.Interfaces;
using MediaLibrary.AVLib;
using Xunit;

namespace CYDANO.Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test writes its media into its own folder.
        /// </summary>
        private readonly string folder = TestMedia.NewFolder();

        private class Run
        {
            public Converter Converter;
            public IAsyncWorkResult Result;
            public readonly List<int?> Percents = new List<int?>();
            /// <summary>
            /// Set by WorkCompleated. Tests wait on it before reading Result.
            /// </summary>
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
        }

        private static Run Convert(ConvertationSettings settings, string source, string target, UserActionRequieredCallback callback = null)
        {
            var run = new Run { Converter = new Converter(1, 1, settings, source, target, callback) };
            // Progress may be raised off the test thread, so adds to the list are locked.
            run.Converter.ProgressChanged += (sender, progress) => { lock (run.Percents) run.Percents.Add(progress.Percents); };
            run.Converter.WorkCompleated += (sender, result) => { run.Result = result; run.Done.Set(); };
            // The handlers are attached before the start, so no early progress or completion is
            // missed.
            TestMedia.Start(run.Converter.RunAsync);
            return run;
        }

        private static ConvertationSettings Settings(FormatId format, VideoSettings video, AudioSettings audio)
        {
            return new ConvertationSettings(format, video, audio);
        }

        private static VideoSettings Video(VideoCodecId codec)
        {
            return new VideoSettings(codec, Resolution.SameAsSource, Bitrate.SameAsSource, Framerate.SameAsSource, false, false);
        }

        private static AudioSettings Audio(AudioCodecId codec)
        {
            return new AudioSettings(codec, Bitrate.SameAsSource, SampleRate.SameAsSource, Channels.SameAsSource);
        }

        [Fact]
        public void EmbeddedProfileCopiesTheStreamsToMp4WithProgress()
        {
            string source = TestMedia.MakeMovie(folder, "source.avi", 5, codecs: "-c:v mpeg4 -c:a libmp3lame");
            string target = Path.Combine(folder, "target.mp4");

            // The first embedded profile is expected to keep the source's mpeg4 video and mp3
            // audio and only change the container.
            Run run = Convert(ProfileHelper.GetEmbeddedProfiles()[0].ConvertationSettings, source, target);
            TestMedia.Wait(run.Done);

            Assert.True(run.Result.Success);
            Assert.False(run.Result.Cancelled);
            Assert.Null(run.Converter.Exception);
            Assert.Contains(run.Percents, p => p > 0);
            var output = new AVLibContext(target);
            // The filename field holds the target path, so its last three characters are the
            // extension.
            Assert.Equal("mp4", output.GetFormatContext().filename.Substring(target.Length - 3));
            Assert.Equal("mpeg4", output.GetVideoCodecContext().codec_name);
            Assert.Equal("mp3", output.GetAudioCodecContext().codec_name);
            output.Close();
        }

        [Fact]
        public void ReencodingFitsThePictureAndTakesTheAskedCodecsRatesAndLength()
        {
            string source = TestMedia.MakeMovie(folder, "source.mp4", 4, codecs: "-c:v libx264 -g 5 -pix_fmt yuv420p -c:a aac");

            // a 16:9 box for a 4:3 picture: the picture is fitted into it, its sides even
            var video = new VideoSettings(VideoCodecId.Mpeg4, new Resolution(320, 180), new Bitrate(800), Framerate.SameAsSource, false, false);
            var audio = new AudioSettings(AudioCodecId.Mp3, new Bitrate(128), new SampleRate(22050), new Channels(1));
            string avi = Path.Combine(folder, "target.avi");
            Run run = Convert(Settings(FormatId.Avi, video, audio), source, avi);
            TestMedia.Wait(run.Done);
            Assert.True(run.Result.Success, run.Converter.Exception?.ToString());
            var output = new AVLibContext(avi);
            Assert.Equal("mpeg4", output.GetVideoCodecContext().codec_name);
            // A 4:3 picture in a 320x180 box is limited by the height: 180 * 4 / 3 = 240 wide.
            Assert.Equal(240, output.GetVideoCodecContext().width);
            Assert.Equal(180, output.GetVideoCodecContext().height);
            Assert.Equal("mp3", output.GetAudioCodecContext().codec_name);
            Assert.Equal(22050, output.GetAudioCodecContext().sample_rate);
            Assert.Equal(1, output.GetAudioCodecContext().channels);
            output.Close();

            // audio only
            string mp3 = Path.Combine(folder, "target.mp3");
            run = Convert(Settings(FormatId.Mp3, Video(VideoCodecId.NoVideoStream), audio), source, mp3);
            TestMedia.Wait(run.Done);
            Assert.True(run.Result.Success);
            output = new AVLibContext(mp3);
            Assert.False(output.HasVideoStream);
            Assert.True(output.HasAudioStream);
            output.Close();

            // from the first second to the third
            ConvertationSettings settings = ProfileHelper.GetEmbeddedProfiles()[0].ConvertationSettings;
            settings.OtherSettings.StartTime = 1;
            settings.OtherSettings.EndTime = 3;
            string part = Path.Combine(folder, "part.mp4");
            run = Convert(settings, source, part);
            TestMedia.Wait(run.Done);
            Assert.True(run.Result.Success);
            output = new AVLibContext(part);
            // The duration is in AV_TIME_BASE units. Cutting from second 1 to second 3 should give
            // about 2 s, with slack for frame and packet boundaries.
            Assert.InRange(AVTools.ToTime(output.GetFormatContext().duration), 1.8, 2.2);
            output.Close();
        }

        [Fact]
        public void MissingSourceAndExistingTargetAreRefusedUnlessTheUserAccepts()
        {
            string source = TestMedia.MakeMovie(folder, "source.mp4", 1);
            string target = TestMedia.MakeMovie(folder, "target.mp4", 1);
            ConvertationSettings settings = ProfileHelper.GetEmbeddedProfiles()[0].ConvertationSettings;

            // The constructor refuses a missing source and an existing target before any work
            // starts, and the target is left untouched.
            Assert.Throws<ConverterException>(() => new Converter(1, 1, settings, Path.Combine(folder, "missing.mp4"), Path.Combine(folder, "new.mp4")));
            Assert.Throws<ConverterException>(() => new Converter(1, 1, settings, source, target));
            Assert.True(File.Exists(target));

            // Starts from an unrelated value so the assertion proves the callback ran and was
            // asked to overwrite.
            UserActionType asked = UserActionType.DownloaderBadStateRestart;
            Run run = Convert(settings, source, target, (object sender, UserActionType type, string[] arguments, out bool accepted) =>
            {
                asked = type;
                accepted = true;
            });
            TestMedia.Wait(run.Done);
            Assert.Equal(UserActionType.OverwriteAsTargetFile, asked);
            Assert.True(run.Result.Success);
        }

        [Fact]
        public void DroppingBothStreamsEndsUnsuccessfulWithTheReason()
        {
            string source = TestMedia.MakeMovie(folder, "source.mp4", 1);

            Run run = Convert(Settings(FormatId.Mp4, Video(VideoCodecId.NoVideoStream), Audio(AudioCodecId.NoAudioStream)), source, Path.Combine(folder, "target.mp4"));
            TestMedia.Wait(run.Done);

            Assert.False(run.Result.Success);
            Assert.False(run.Result.Cancelled);
            Assert.IsType<ConverterException>(run.Converter.Exception);
            Assert.Contains("does not contain any stream", run.Converter.Exception.Message);
        }

        [Fact]
        public void TargetThatCantBeOpenedEndsUnsuccessfulWithTheReason()
        {
            string source = TestMedia.MakeMovie(folder, "source.mp4", 1);

            // The "missing" folder is never created, so the target cannot be opened.
            Run run = Convert(ProfileHelper.GetEmbeddedProfiles()[0].ConvertationSettings, source, Path.Combine(folder, "missing", "target.mp4"));
            TestMedia.Wait(run.Done);

            Assert.False(run.Result.Success);
            Assert.IsType<ConverterException>(run.Converter.Exception);
            Assert.Contains("Could not open", run.Converter.Exception.Message);
        }

        [Fact]
        public void SettingsTheEncoderRefusesEndUnsuccessfulWithTheReason()
        {
            // the source's AAC audio is mono at about 69 kb/s: the converter asks MP2 for that lower rate, which MP2 refuses
            string source = TestMedia.MakeMovie(folder, "source.mp4", 1);
            var audio = new AudioSettings(AudioCodecId.Mp2, new Bitrate(128), SampleRate.SameAsSource, Channels.SameAsSource);

            Run run = Convert(Settings(FormatId.Avi, Video(VideoCodecId.Mpeg4), audio), source, Path.Combine(folder, "target.avi"));
            TestMedia.Wait(run.Done);

            Assert.False(run.Result.Success);
            Assert.IsType<ConverterException>(run.Converter.Exception);
            Assert.Contains("Error while opening encoder for output stream", run.Converter.Exception.Message);
        }

        [Fact]
        public void CancelEndsARunningConversionAtOnce()
        {
            // A long 60 s source re-encoded to H.264 keeps the conversion busy when the cancel
            // arrives.
            string source = TestMedia.MakeMovie(folder, "source.mp4", 60, "640x480", "-c:v mpeg4 -c:a aac");
            var started = new ManualResetEventSlim();

            var converter = new Converter(1, 1, Settings(FormatId.Mp4, Video(VideoCodecId.H264X264), Audio(AudioCodecId.SameAsSource)), source, Path.Combine(folder, "target.mp4"));
            IAsyncWorkResult result = null;
            var done = new ManualResetEventSlim();
            converter.ProgressChanged += (sender, progress) => started.Set();
            converter.WorkCompleated += (sender, workResult) => { result = workResult; done.Set(); };
            TestMedia.Start(converter.RunAsync);
            // Waits for the first progress so the cancel hits a conversion that is already
            // running.
            TestMedia.Wait(started);

            converter.CancelAsync();
            // The limit of 5 passed here makes a stop that does not come quickly fail the test.
            TestMedia.Wait(done, 5);
            Assert.True(result.Cancelled);
            Assert.False(result.Success);
        }
    }
}
