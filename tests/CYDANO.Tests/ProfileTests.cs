using System;
using System.IO;
using CYDANO.Business.Helpers;
using CYDANO.Business.Repositories;
using CYDANO.Shared.Data.Gui;
using Xunit;

namespace CYDANO.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts without a profiles file.
        /// </summary>
        public ProfileTests()
        {
            // profiles.xml goes to <application data>/<appName of App.config>: a folder of the test's own
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TestMedia.NewFolder());
        }

        /// <summary>
        /// This profile sets a non-default value in every part, so a round trip through the file
        /// checks each one.
        /// </summary>
        private static Profile UserProfile(string name)
        {
            var settings = new ConvertationSettings(
                FormatId.Avi,
                new VideoSettings(VideoCodecId.Mpeg4, new Resolution(640, 360, "nhd"), new Bitrate(800), new Framerate(new Rational(30000, 1001)), true, true),
                new AudioSettings(AudioCodecId.Wav16Bit, Bitrate.Fixed, new SampleRate(48000), Channels.SameAsSource));
            // StartTime is set and EndTime left unset, so the read-back checks both.
            settings.OtherSettings.StartTime = 5;
            return new Profile(name, "mine", settings, true);
        }

        [Fact]
        public void FirstReadWritesTheEmbeddedProfile()
        {
            // The first read finds no file, writes one holding only the built-in profile, and
            // returns that profile.
            ProfileCollection profiles = new ProfileRepository().GetAll();

            Assert.True(File.Exists(FileHelper.GetProfileXmlFilename()));
            Profile embedded = Assert.Single(profiles);
            Assert.Equal("Youtube to MP4 (stream copy)", embedded.Name);
            Assert.False(embedded.UserProfile);
            Assert.Equal(FormatId.Mp4, embedded.ConvertationSettings.FormatId);
            Assert.Equal(VideoCodecId.StreamCopy, embedded.ConvertationSettings.VideoSettings.CodecId);
            Assert.True(embedded.ConvertationSettings.VideoSettings.Resolution.IsSameAsSource);
            Assert.True(embedded.ConvertationSettings.AudioSettings.Bitrate.IsSameAsSource);
        }

        [Fact]
        public void AddedUpdatedAndDeletedProfilesComeBackAsWritten()
        {
            var repository = new ProfileRepository();
            repository.Add(UserProfile("mine"));

            // Index 1 is used because the built-in profile stays first. A fresh repository reads
            // back from the file, not from the instance that added.
            Profile read = new ProfileRepository().GetAll()[1];
            Assert.Equal("mine", read.Name);
            Assert.True(read.UserProfile);
            VideoSettings video = read.ConvertationSettings.VideoSettings;
            Assert.Equal(VideoCodecId.Mpeg4, video.CodecId);
            Assert.Equal("640x360", video.Resolution.ToString(true));
            Assert.False(video.Resolution.IsSameAsSource);
            // Bitrate(800) is written as 800000, a factor of 1000.
            Assert.Equal("800000", video.Bitrate.ToString(true));
            Assert.Equal("30000/1001", video.Framerate.ToString(true));
            Assert.True(video.FixedResolution);
            Assert.True(video.Deinterlace);
            AudioSettings audio = read.ConvertationSettings.AudioSettings;
            Assert.True(audio.Bitrate.IsFixed);
            Assert.Equal("48000", audio.SampleRate.ToString(true));
            Assert.True(audio.Channels.IsSameAsSource);
            Assert.Equal(5, read.ConvertationSettings.OtherSettings.StartTime);
            Assert.Null(read.ConvertationSettings.OtherSettings.EndTime);

            Profile changed = UserProfile("renamed");
            changed.ConvertationSettings.AudioSettings.Channels = new Channels(2);
            // Update finds the profile by its old name, so it can rename it.
            repository.Update("mine", changed);
            read = repository.GetAll()[1];
            Assert.Equal("renamed", read.Name);
            Assert.Equal("2", read.ConvertationSettings.AudioSettings.Channels.ToString(true));

            repository.Delete("renamed");
            Assert.Single(repository.GetAll());
        }

        [Fact]
        public void SameNameAndMissingNamesAreRefused()
        {
            var repository = new ProfileRepository();
            repository.Add(UserProfile("mine"));

            // A duplicate name on add, an unknown name on update or delete, and an empty profile
            // all throw. The two stored profiles stay as they were.
            Assert.Throws<InvalidOperationException>(() => repository.Add(UserProfile("mine")));
            Assert.Throws<InvalidOperationException>(() => repository.Update("other", UserProfile("other")));
            Assert.Throws<InvalidOperationException>(() => repository.Delete("other"));
            Assert.Throws<InvalidOperationException>(() => ProfileHelper.ValidateProfile(new Profile()));
            Assert.Equal(2, repository.GetAll().Count);

            // a damaged file is refused, not replaced by the new profile alone
            File.WriteAllText(FileHelper.GetProfileXmlFilename(), "<ProfileCollection><Profile>");
            Assert.Throws<InvalidOperationException>(() => repository.Add(UserProfile("other")));
            Assert.Equal("<ProfileCollection><Profile>", File.ReadAllText(FileHelper.GetProfileXmlFilename()));
        }

        [Fact]
        public void NewProfileTakesTheNextFreeName()
        {
            var repository = new ProfileRepository();

            Profile first = ProfileHelper.GetNewProfile();
            Assert.Equal("New user profile", first.Name);
            Assert.True(first.UserProfile);
            repository.Add(first);
            repository.Add(UserProfile("New user profile 1"));

            // Names count up from the bare name: with it and " 1" taken, " 2" comes next.
            Assert.Equal("New user profile 2", ProfileHelper.GetNewProfile().Name);
            Assert.True(ProfileHelper.IsProfileNameExists("New user profile 1"));
        }
    }
}
