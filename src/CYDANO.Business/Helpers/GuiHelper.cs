/*
 * Builds and caches the fixed tables of output container formats, audio codecs and video codecs,
 * and answers lookups against them by id. Each table is built on first request into a private
 * static array, and later calls return that array. The fixed codec id arrays declared in the class
 * feed the format table. GetFormat, GetAudioCodec and GetVideoCodec scan their table and throw
 * InvalidOperationException when an id is absent, and the id-array overloads map each id through
 * those single lookups. Format entries refer to codecs only by id, so any id a caller looks up
 * from a format list needs a matching entry in the codec table.
 */
using CYDANO.Shared.Data;
using CYDANO.Shared.Data.Gui;

namespace CYDANO.Business.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The GUI helper.
    /// </summary>
    public class GuiHelper
    {
        /// <summary>
        /// The format descriptors.
        /// </summary>
        private static FormatDescriptor[] formats;

        /// <summary>
        /// The audio codec descriptors.
        /// </summary>
        private static AudioCodecDescriptor[] audioCodecs;

        /// <summary>
        /// The video codec descriptors.
        /// </summary>
        private static VideoCodecDescriptor[] videoCodecs;

        /// <summary>
        /// Get the format descriptor for the specified format
        /// </summary>
        /// <param name="id">The format id.</param>
        /// <returns>The <see cref="FormatDescriptor" />.</returns>
        /// <exception cref="System.InvalidOperationException">Format not found</exception>
        public static FormatDescriptor GetFormat(FormatId id)
        {
            // Linear scan of the cached table where the first entry with a matching Id wins, so a
            // later entry reusing an id could never be returned. Going through GetFormats also
            // triggers the one-time build on the first call.
            foreach(FormatDescriptor format in GetFormats())
            {
                if(format.Id == id)
                {
                    return format;
                }
            }

            // Reached only when no entry matches, so callers get an exception rather than null for
            // an id with no entry in GetFormats.
            throw new InvalidOperationException("Format not found");
        }

        /// <summary>
        /// Get the available video formats
        /// </summary>
        /// <returns>All video format descriptors.</returns>
        public static FormatDescriptor[] GetVideoFormats()
        {
            // The audio-only entries in GetFormats pass null in their video codec slot, and this
            // split depends on that null showing up as SupportedVideoCodecs. A format given an
            // empty array instead of null would still pass this filter and count as video.
            IEnumerable<FormatDescriptor> videoFormats = GetFormats().Where(item => item.SupportedVideoCodecs != null);
            // Count() runs the filter over the table and ToArray() runs it a second time. Both see
            // the same cached array, so the two passes agree.
            if(videoFormats.Count() > 0)
            {
                return videoFormats.ToArray();
            }

            // With no match the caller gets a fresh zero-length array, never null, so the result
            // can be iterated without a null check.
            return new FormatDescriptor[0];
        }

        /// <summary>
        /// Get the available audio-only formats
        /// </summary>
        /// <returns>All audio-only format descriptors.</returns>
        public static FormatDescriptor[] GetAudioOnlyFormats()
        {
            // Mirror of GetVideoFormats that keeps only entries whose video codec list is null,
            // which are the five audio-only entries built at the end of GetFormats: MP3, MP2,
            // FLAC, M4R and WAV.
            IEnumerable<FormatDescriptor> audioOnlyFormats = GetFormats().Where(item => item.SupportedVideoCodecs == null);
            if(audioOnlyFormats.Count() > 0)
            {
                return audioOnlyFormats.ToArray();
            }

            // As in GetVideoFormats, an empty match returns a new empty array instead of null.
            return new FormatDescriptor[0];
        }

        /// <summary>
        /// Default audio codec id's that are included with each format descriptor.
        /// The ordering of the audio codec in this array is important for the (most likely) default
        /// selected audio codec. The first one in here is selected.
        /// </summary>
        private static readonly AudioCodecId[] DefaultAudioCodecs = new[]
            {
                AudioCodecId.NoAudioStream,
                AudioCodecId.SameAsSource,
                AudioCodecId.StreamCopy,
                AudioCodecId.Mp3,
                AudioCodecId.Aac,
                AudioCodecId.Ac3,
                AudioCodecId.Wmav1,
                AudioCodecId.Wmav2,
                AudioCodecId.Mp2,
                AudioCodecId.Wav16Bit,
                AudioCodecId.Wav32Bit,
                AudioCodecId.WavU8Bit
            };

        /// <summary>
        /// Supported audio codecs in AVI container.
        /// </summary>
        private static readonly AudioCodecId[] AviAudioCodecs = new[]
            {
               AudioCodecId.NoAudioStream,
               AudioCodecId.SameAsSource,
               AudioCodecId.StreamCopy,
               AudioCodecId.Mp3,
               AudioCodecId.Ac3,
               AudioCodecId.Wmav1,
               AudioCodecId.Wmav2,
               AudioCodecId.Mp2,
               AudioCodecId.Wav16Bit,
               AudioCodecId.Wav32Bit,
               AudioCodecId.WavU8Bit
    };

        /// <summary>
        /// Default video codec id's that are included with each format descriptor.
        /// The ordering of the video codec in this array is important for the (most likely) default
        /// selected video codec. The first one in here is selected.
        /// </summary>
        private static readonly VideoCodecId[] DefaultVideoCodecs = new[]
                {
                    VideoCodecId.NoVideoStream,
                    VideoCodecId.SameAsSource,
                    VideoCodecId.StreamCopy,
                    VideoCodecId.Mpeg4,
                    VideoCodecId.Mpeg4Ms1,
                    VideoCodecId.Mpeg4Ms2,
                    VideoCodecId.Mpeg4Ms3,
                    VideoCodecId.H261,
                    VideoCodecId.H263,
                    VideoCodecId.H263p,
                    VideoCodecId.H264X264,
                    VideoCodecId.Xvid,
                    VideoCodecId.Mpeg1Video,
                    VideoCodecId.Mpeg2Video,
                    VideoCodecId.Theora,
                    VideoCodecId.Flv1,
                    VideoCodecId.Ffv1
                };

        /// <summary>
        /// Retrieves all format descriptors.
        /// </summary>
        /// <returns>All format descriptors.</returns>
        public static FormatDescriptor[] GetFormats()
        {
            // Lazy cache where the first call builds the table and stores it, and later calls
            // return the same array instance. A caller that writes into the returned array
            // therefore changes what every later caller sees.
            if(formats != null)
            {
                return formats;
            }

            // Entry order here sets the order that GetFormats, GetVideoFormats and
            // GetAudioOnlyFormats return, and the order GetFormat searches. The static readonly
            // codec id arrays used below are set during type initialization, before any static
            // method can run, so they are not null here.
            List<FormatDescriptor> supportedFormats = new List<FormatDescriptor>();

            // Add the video formats
            supportedFormats.Add(new FormatDescriptor(FormatId.Avi, "AVI", "avi", new[] { "avi" }, AviAudioCodecs, DefaultVideoCodecs, 0, 3, 3));
            // MP4 takes DefaultAudioCodecs, which includes Aac. The AVI entry above takes
            // AviAudioCodecs, which is the same list without Aac.
            supportedFormats.Add(new FormatDescriptor(FormatId.Mp4, "MP4", "mp4", new[] { "mp4" }, DefaultAudioCodecs, DefaultVideoCodecs, 0, 4, 3));
            // FLV builds its lists inline: the three special choices (no stream, same as source,
            // stream copy) first, then only the codecs this entry accepts.
            supportedFormats.Add(new FormatDescriptor(FormatId.Flv, "FLV", "flv", new[] { "flv" }, new[] { AudioCodecId.NoAudioStream, AudioCodecId.SameAsSource, AudioCodecId.StreamCopy, AudioCodecId.Mp3, AudioCodecId.Aac }, new[] { VideoCodecId.NoVideoStream, VideoCodecId.SameAsSource, VideoCodecId.StreamCopy, VideoCodecId.Flv1, VideoCodecId.H264X264 }, 0, 4, 4));
            // ASF and WMV get identical codec lists, but each is built as its own array.
            supportedFormats.Add(new FormatDescriptor(FormatId.Asf, "ASF", "asf", new[] { "asf" }, new[] { AudioCodecId.NoAudioStream, AudioCodecId.SameAsSource, AudioCodecId.StreamCopy, AudioCodecId.Mp3, AudioCodecId.Wmav1, AudioCodecId.Wmav2 }, new[] { VideoCodecId.NoVideoStream, VideoCodecId.SameAsSource, VideoCodecId.StreamCopy, VideoCodecId.Mpeg4Ms1, VideoCodecId.Mpeg4Ms2, VideoCodecId.Mpeg4Ms3, VideoCodecId.Wmv1, VideoCodecId.Wmv2 }, 0, 5, 5));
            // WMV passes the same third string as ASF, "asf", but its own extension list { "wmv"
            // }. The two entries therefore differ only in id, display name, extension and the last
            // numeric argument (5 against 7).
            supportedFormats.Add(new FormatDescriptor(FormatId.Wmv, "WMV", "asf", new[] { "wmv" }, new[] { AudioCodecId.NoAudioStream, AudioCodecId.SameAsSource, AudioCodecId.StreamCopy, AudioCodecId.Mp3, AudioCodecId.Wmav1, AudioCodecId.Wmav2 }, new[] { VideoCodecId.NoVideoStream, VideoCodecId.SameAsSource, VideoCodecId.StreamCopy, VideoCodecId.Mpeg4Ms1, VideoCodecId.Mpeg4Ms2, VideoCodecId.Mpeg4Ms3, VideoCodecId.Wmv1, VideoCodecId.Wmv2 }, 0, 5, 7));
            // MOV uses the same shared default audio and video id arrays as MP4, with the same
            // trailing numbers 0, 4, 3.
            supportedFormats.Add(new FormatDescriptor(FormatId.Mov, "MOV", "mov", new[] { "mov" }, DefaultAudioCodecs, DefaultVideoCodecs, 0, 4, 3));
            // 3GP and 3G2 differ only in id, names and extension. Both allow AmrNb, which the
            // audio codec table limits to a single 8000 sample rate and one channel.
            supportedFormats.Add(new FormatDescriptor(FormatId.ThreeGp, "3GP", "3gp", new[] { "3gp" }, new[] { AudioCodecId.NoAudioStream, AudioCodecId.SameAsSource, AudioCodecId.StreamCopy, AudioCodecId.AmrNb, AudioCodecId.Aac }, new[] { VideoCodecId.NoVideoStream, VideoCodecId.SameAsSource, VideoCodecId.StreamCopy, VideoCodecId.Mpeg4, VideoCodecId.H263, VideoCodecId.H264X264 }, 0, 3, 4));
            supportedFormats.Add(new FormatDescriptor(FormatId.ThreeGp2, "3G2", "3g2", new[] { "3g2" }, new[] { AudioCodecId.NoAudioStream, AudioCodecId.SameAsSource, AudioCodecId.StreamCopy, AudioCodecId.AmrNb, AudioCodecId.Aac }, new[] { VideoCodecId.NoVideoStream, VideoCodecId.SameAsSource, VideoCodecId.StreamCopy, VideoCodecId.Mpeg4, VideoCodecId.H263, VideoCodecId.H264X264 }, 0, 3, 4));
            // OGG is the only video format here whose lists leave out SameAsSource. That leaves
            // disable, stream copy and Vorbis or Flac for audio, and disable, stream copy and
            // Theora for video.
            supportedFormats.Add(new FormatDescriptor(FormatId.Ogv, "OGG", "ogg", new[] { "ogg" }, new[] { AudioCodecId.NoAudioStream, AudioCodecId.StreamCopy, AudioCodecId.Vorbis, AudioCodecId.Flac }, new[] { VideoCodecId.NoVideoStream, VideoCodecId.StreamCopy, VideoCodecId.Theora }, 0, 2, 2));

            // Add the audio formats
            supportedFormats.Add(new FormatDescriptor(FormatId.Mp3, "MP3 (Audio only)", "mp3", new[] { "mp3" }, new[] { AudioCodecId.StreamCopy, AudioCodecId.Mp3 }, null, 0, 1, 0));
            // Like the MP3 entry above, every audio-only entry starts its audio list with
            // StreamCopy, has no NoAudioStream or SameAsSource choice, and passes null for video
            // codecs, which is the mark GetAudioOnlyFormats selects on.
            supportedFormats.Add(new FormatDescriptor(FormatId.Mp2, "MP2 (Audio only)", "mp2", new[] { "mp2" }, new[] { AudioCodecId.StreamCopy, AudioCodecId.Mp2 }, null, 0, 1, 0));
            supportedFormats.Add(new FormatDescriptor(FormatId.Flac, "FLAC (Audio only, lossless)", "flac", new[] { "flac" }, new[] { AudioCodecId.StreamCopy, AudioCodecId.Flac }, null, 0, 1, 0));
            // M4R passes "mp4" as its third string, while its extension list holds "m4r".
            supportedFormats.Add(new FormatDescriptor(FormatId.M4R, "M4R (Audio only)", "mp4", new[] { "m4r" }, new[] { AudioCodecId.StreamCopy, AudioCodecId.Aac }, null, 0, 1, 0));
            // WAV offers three PCM depths. The Wav16Bit48 entry from the audio codec table appears
            // neither here nor in any other format list.
            supportedFormats.Add(new FormatDescriptor(FormatId.Wav, "Windows PCM (Audio only)", "wav", new[] { "wav" }, new[] { AudioCodecId.StreamCopy, AudioCodecId.WavU8Bit, AudioCodecId.Wav16Bit, AudioCodecId.Wav32Bit }, null, 0, 2, 0));

            // The cache is assigned only after the whole list is built. If a descriptor
            // constructor threw part way, formats would stay null and the next call would rebuild
            // from the start.
            formats = supportedFormats.ToArray();
            return formats;
        }

        /// <summary>
        /// Get the audio codec descriptor for the specified audio codec.
        /// </summary>
        /// <param name="id">The audio codec id.</param>
        /// <returns>The <see cref="AudioCodecDescriptor" />.</returns>
        /// <exception cref="System.InvalidOperationException">Audio codec not found</exception>
        public static AudioCodecDescriptor GetAudioCodec(AudioCodecId id)
        {
            // Same scan-and-throw pattern as GetFormat, over the audio codec table, and the first
            // matching entry wins.
            foreach(AudioCodecDescriptor desc in GetAudioCodecs())
            {
                if(desc.Id == id)
                {
                    return desc;
                }
            }

            // An audio codec id that appears in a format list but has no entry in GetAudioCodecs
            // surfaces here when it is looked up.
            throw new InvalidOperationException("Audio codec not found");
        }

        /// <summary>
        /// Get multiple audio codec descriptors from an array of audio codec ids.
        /// </summary>
        /// <param name="ids">The audio codec ids.</param>
        /// <returns>Audio codec descriptors, for the specified input audio codec ids.</returns>
        public static AudioCodecDescriptor[] GetAudioCodecs(AudioCodecId[] ids)
        {
            // The result keeps the input order and repeats duplicates. An empty ids array gives an
            // empty result, a null one throws from the foreach, and any unknown id aborts the
            // whole call with GetAudioCodec's exception.
            List<AudioCodecDescriptor> descriptors = new List<AudioCodecDescriptor>();

            foreach(AudioCodecId id in ids)
            {
                // Each id triggers its own linear scan of the cached audio table. For example,
                // three ids against the fifteen entries here means up to forty-five comparisons.
                descriptors.Add(GetAudioCodec(id));
            }

            return descriptors.ToArray();
        }

        /// <summary>
        /// Retrieves a list of detailed audio codec information.
        /// </summary>
        /// <returns>A list of detailed audio codec information.</returns>
        public static AudioCodecDescriptor[] GetAudioCodecs()
        {
            // Both locals are created on every call but are only read while the table is first
            // being built. After that the cached array is returned and they go unused.
            Bitrate defaultAudioBitrate = new Bitrate(192);

            // Define samplerates that are valid for most encoders.
            SampleRate standard44Khz = new SampleRate(44100);

            // Lazy cache: built once, then later calls return the same array instance.
            if(audioCodecs == null)
            {
                List<AudioCodecDescriptor> codecs = new List<AudioCodecDescriptor>();

                // Add a couple of special entries.
                codecs.Add(new AudioCodecDescriptor(AudioCodecId.NoAudioStream, "Disable"));
                // The Disable entry above uses the two-argument constructor with no lists.
                // SameAsSource offers the default sample rate and channel lists but only
                // SameAsSource for bitrate. Its default sample rate is 44100, while its default
                // bitrate and channels stay SameAsSource.
                codecs.Add(new AudioCodecDescriptor(AudioCodecId.SameAsSource, "Same as source", null, DefaultSettingsHelper.GetDefaultSamplerates(), new[] { Bitrate.SameAsSource }, DefaultSettingsHelper.GetDefaultChannels(), standard44Khz, Bitrate.SameAsSource, Channels.SameAsSource));
                // StreamCopy narrows every list, and every default, to SameAsSource alone.
                codecs.Add(new AudioCodecDescriptor(AudioCodecId.StreamCopy, "Stream copy", null, new[] { SampleRate.SameAsSource }, new[] { Bitrate.SameAsSource }, new[] { Channels.SameAsSource }, SampleRate.SameAsSource, Bitrate.SameAsSource, Channels.SameAsSource));

                // Add the real codecs.
                codecs.Add(new AudioCodecDescriptor(AudioCodecId.Mp3, "MP3 (MPEG audio layer 3)", "libmp3lame", DefaultSettingsHelper.GetDefaultSamplerates(), DefaultSettingsHelper.GetDefaultAudioBitrates(), DefaultSettingsHelper.GetDefaultChannels(), standard44Khz, defaultAudioBitrate, Channels.SameAsSource));
                // Like Mp3 above, the lossy encoders share the default sample rate, bitrate and
                // channel lists, with 44100 and 192 as defaults and SameAsSource for channels.
                codecs.Add(new AudioCodecDescriptor(AudioCodecId.Aac, "AAC (Advanced Audio Coding)", "libfaac", DefaultSettingsHelper.GetDefaultSamplerates(), DefaultSettingsHelper.GetDefaultAudioBitrates(), DefaultSettingsHelper.GetDefaultChannels(), standard44Khz, defaultAudioBitrate, Channels.SameAsSource));
                codecs.Add(new AudioCodecDescriptor(AudioCodecId.Ac3, "AC-3 (ATSC A/52A)", "ac3", DefaultSettingsHelper.GetDefaultSamplerates(), DefaultSettingsHelper.GetDefaultAudioBitrates(), DefaultSettingsHelper.GetDefaultChannels(), standard44Khz, defaultAudioBitrate, Channels.SameAsSource));
                codecs.Add(new AudioCodecDescriptor(AudioCodecId.Wmav1, "Windows Media Audio 1", "wmav1", DefaultSettingsHelper.GetDefaultSamplerates(), DefaultSettingsHelper.GetDefaultAudioBitrates(), DefaultSettingsHelper.GetDefaultChannels(), standard44Khz, defaultAudioBitrate, Channels.SameAsSource));
                codecs.Add(new AudioCodecDescriptor(AudioCodecId.Wmav2, "Windows Media Audio 2", "wmav2", DefaultSettingsHelper.GetDefaultSamplerates(), DefaultSettingsHelper.GetDefaultAudioBitrates(), DefaultSettingsHelper.GetDefaultChannels(), standard44Khz, defaultAudioBitrate, Channels.SameAsSource));
                // Mp2 is the one entry here that swaps in its own sample rate list instead of the
                // default one.
                codecs.Add(new AudioCodecDescriptor(AudioCodecId.Mp2, "MP2 (MPEG audio layer 2)", "mp2", DefaultSettingsHelper.GetMp2Samplerates(), DefaultSettingsHelper.GetDefaultAudioBitrates(), DefaultSettingsHelper.GetDefaultChannels(), standard44Khz, defaultAudioBitrate, Channels.SameAsSource));
                // The PCM entries offer only Bitrate.Fixed, both as their bitrate choice and as
                // their default.
                codecs.Add(new AudioCodecDescriptor(AudioCodecId.Wav16Bit, "WAV (PCM 16-bit)", "pcm_s16le", DefaultSettingsHelper.GetDefaultSamplerates(), new[] { Bitrate.Fixed }, DefaultSettingsHelper.GetDefaultChannels(), standard44Khz, Bitrate.Fixed, Channels.SameAsSource));
                // Shares its display name and third string with Wav16Bit and differs only by id, a
                // single 48000 sample rate and stereo only. Its defaults are passed as plain
                // zeros.
                codecs.Add(new AudioCodecDescriptor(AudioCodecId.Wav16Bit48, "WAV (PCM 16-bit)", "pcm_s16le", new[] { new SampleRate(48000) }, new[] { Bitrate.Fixed }, new[] { Channels.Stereo }, 0, 0, 0));
                codecs.Add(new AudioCodecDescriptor(AudioCodecId.Wav32Bit, "WAV (PCM 32-bit)", "pcm_f32le", DefaultSettingsHelper.GetDefaultSamplerates(), new[] { Bitrate.Fixed }, DefaultSettingsHelper.GetDefaultChannels(), standard44Khz, Bitrate.Fixed, Channels.SameAsSource));
                // Unlike Wav16Bit and Wav32Bit, WavU8Bit defaults its sample rate to SameAsSource
                // instead of 44100.
                codecs.Add(new AudioCodecDescriptor(AudioCodecId.WavU8Bit, "WAV (PCM 8-bit)", "pcm_u8", DefaultSettingsHelper.GetDefaultSamplerates(), new[] { Bitrate.Fixed }, DefaultSettingsHelper.GetDefaultChannels(), SampleRate.SameAsSource, Bitrate.Fixed, Channels.SameAsSource));
                // FLAC follows the PCM pattern with only Bitrate.Fixed, even though it takes the
                // default sample rate and channel lists.
                codecs.Add(new AudioCodecDescriptor(AudioCodecId.Flac, "FLAC (Free Lossless Audio Codec)", "flac", DefaultSettingsHelper.GetDefaultSamplerates(), new[] { Bitrate.Fixed }, DefaultSettingsHelper.GetDefaultChannels(), standard44Khz, Bitrate.Fixed, Channels.SameAsSource));
                codecs.Add(new AudioCodecDescriptor(AudioCodecId.Vorbis, "Vorbis", "libvorbis", DefaultSettingsHelper.GetDefaultSamplerates(), DefaultSettingsHelper.GetDefaultAudioBitrates(), DefaultSettingsHelper.GetDefaultChannels(), standard44Khz, defaultAudioBitrate, Channels.SameAsSource));
                // AmrNb is limited to a single 8000 sample rate and one channel. Its bitrate
                // choices are SameAsSource plus a set of two-argument Bitrate values, and its
                // defaults are passed as plain numbers.
                codecs.Add(new AudioCodecDescriptor(AudioCodecId.AmrNb, "AMR Narrow-Band", "libopencore_amrnb", new[] { new SampleRate(8000) }, new[] { Bitrate.SameAsSource, new Bitrate(475, 100), new Bitrate(515, 100), new Bitrate(59, 10), new Bitrate(67, 10), new Bitrate(74, 10), new Bitrate(795, 100), new Bitrate(102, 10), new Bitrate(122, 10), }, new[] { new Channels(1) }, 0, 8, 0));

                // Assigned once after the whole list is built, so later calls skip the block
                // above.
                audioCodecs = codecs.ToArray();
            }

            return audioCodecs;
        }

        /// <summary>
        /// Retrieves all video codec descriptors.
        /// </summary>
        /// <param name="ids">The video codec ids.</param>
        /// <returns>Video codec descriptors, for the specified input video codec ids.</returns>
        public static VideoCodecDescriptor[] GetVideoCodecs(VideoCodecId[] ids)
        {
            // The result keeps the input order and repeats duplicates. An empty ids array gives an
            // empty result, a null one throws from the foreach, and an unknown id aborts the call
            // with GetVideoCodec's exception.
            List<VideoCodecDescriptor> descriptors = new List<VideoCodecDescriptor>();

            foreach(VideoCodecId id in ids)
            {
                descriptors.Add(GetVideoCodec(id));
            }

            return descriptors.ToArray();
        }

        /// <summary>
        /// Retrieves the video codec descriptor, with the specified id.
        /// </summary>
        /// <param name="id">The id of the requested video codec descriptor.</param>
        /// <returns>The video codec descriptor requested.</returns>
        /// <exception cref="System.InvalidOperationException">Video codec not found</exception>
        public static VideoCodecDescriptor GetVideoCodec(VideoCodecId id)
        {
            // Same scan-and-throw pattern as GetAudioCodec, over the video codec table.
            foreach(VideoCodecDescriptor desc in GetVideoCodecs())
            {
                if(desc.Id == id)
                {
                    return desc;
                }
            }

            // A video codec id that appears in a format list but has no entry in GetVideoCodecs
            // surfaces here when it is looked up.
            throw new InvalidOperationException("Video codec not found");
        }

        /// <summary>
        /// Retrieves a list with descriptions about all supported video codecs.
        /// </summary>
        /// <returns>a list of video codec decriptions.</returns>
        public static VideoCodecDescriptor[] GetVideoCodecs()
        {
            // Lazy cache: built once on the first call, then the same array instance is returned.
            if(videoCodecs == null)
            {
                List<VideoCodecDescriptor> codecs = new List<VideoCodecDescriptor>();

                // First add a couple of special entries.
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.NoVideoStream, "Disable"));
                // The Disable entry above uses the two-argument constructor. SameAsSource offers
                // the default framerate, bitrate and resolution lists, but every default is
                // SameAsSource, and StreamCopy below narrows each list to SameAsSource alone.
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.SameAsSource, "Same as source", null, DefaultSettingsHelper.GetDefaultFramerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetDefaultResolutions(), Framerate.SameAsSource, Bitrate.SameAsSource, Resolution.SameAsSource));
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.StreamCopy, "Stream copy", null, new[] { Framerate.SameAsSource }, new[] { Bitrate.SameAsSource }, new[] { Resolution.SameAsSource }, Framerate.SameAsSource, Bitrate.SameAsSource, Resolution.SameAsSource));

                // Add the real codecs.
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.Mpeg4, "MPEG-4 part 2", "mpeg4", DefaultSettingsHelper.GetDefaultFramerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetDefaultResolutions(), 3, 35, 0));
                // Like Mpeg4 above, most real codecs share the default lists and the trailing
                // numbers 3, 35, 0. The exceptions are H261 and H263 (1, 12, 1), H263p and Wmv1
                // (3, 39, 0), Ffv1 (3, 0, 0) and Dv (0, 0, 1).
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.Mpeg4Ms1, "MPEG-4 part 2 Microsoft var. version 1", "msmpeg4v1", DefaultSettingsHelper.GetDefaultFramerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetDefaultResolutions(), 3, 35, 0));
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.Mpeg4Ms2, "MPEG-4 part 2 Microsoft var. version 2", "msmpeg4v2", DefaultSettingsHelper.GetDefaultFramerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetDefaultResolutions(), 3, 35, 0));
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.Mpeg4Ms3, "MPEG-4 part 2 Microsoft var. version 3", "msmpeg4", DefaultSettingsHelper.GetDefaultFramerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetDefaultResolutions(), 3, 35, 0));
                // H261 and H263 take the H263 framerate list and their own resolution lists
                // instead of the defaults.
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.H261, "H.261", "h261", DefaultSettingsHelper.GetH263Framerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetH261Resolutions(), 1, 12, 1));
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.H263, "H.263 / H.263-1996", "h263", DefaultSettingsHelper.GetH263Framerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetH263Resolutions(), 1, 12, 1));
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.H263p, "H.263+ / H.263-1998 / H.263 version 2", "h263p", DefaultSettingsHelper.GetDefaultFramerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetDefaultResolutions(), 3, 39, 0));
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.H264X264, "H.264 / AVC / MPEG-4 AVC / MPEG-4 part 10", "libx264", DefaultSettingsHelper.GetDefaultFramerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetDefaultResolutions(), 3, 35, 0));
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.Xvid, "XviD MPEG-4 part 2", "libxvid", DefaultSettingsHelper.GetDefaultFramerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetDefaultResolutions(), 3, 35, 0));
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.Flv1, "Flash Video (FLV) / Sorenson Spark / Sorenson H.263", "flv", DefaultSettingsHelper.GetDefaultFramerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetDefaultResolutions(), 3, 35, 0));
                // MPEG-1 and MPEG-2 video both take the Mpeg12 framerate list, with default
                // bitrates and resolutions.
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.Mpeg1Video, "MPEG-1 video", "mpeg1video", DefaultSettingsHelper.GetMpeg12Framerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetDefaultResolutions(), 3, 35, 0));
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.Mpeg2Video, "MPEG-2 video", "mpeg2video", DefaultSettingsHelper.GetMpeg12Framerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetDefaultResolutions(), 3, 35, 0));
                // Wmv1 and Wmv2 are the two ids here that appear only in the ASF and WMV format
                // lists.
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.Wmv1, "Windows Media Video 7", "wmv1", DefaultSettingsHelper.GetDefaultFramerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetDefaultResolutions(), 3, 39, 0));
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.Wmv2, "Windows Media Video 8", "wmv2", DefaultSettingsHelper.GetDefaultFramerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetDefaultResolutions(), 3, 35, 0));
                // Rv10 and Rv20 appear in no format list in GetFormats, so only a direct id lookup
                // reaches them.
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.Rv10, "RealVideo 1.0", "rv10", DefaultSettingsHelper.GetDefaultFramerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetDefaultResolutions(), 3, 35, 0));
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.Rv20, "RealVideo 2.0", "rv20", DefaultSettingsHelper.GetDefaultFramerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetDefaultResolutions(), 3, 35, 0));
                // Ffv1 offers only Bitrate.Fixed as its bitrate choice.
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.Ffv1, "FFmpeg video codec #1 (lossless)", "ffv1", DefaultSettingsHelper.GetDefaultFramerates(), new[] { Bitrate.Fixed }, DefaultSettingsHelper.GetDefaultResolutions(), 3, 0, 0));
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.Theora, "Theora", "libtheora", DefaultSettingsHelper.GetDefaultFramerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetDefaultResolutions(), 3, 35, 0));
                // This VideoCodecId.Vorbis entry appears in no video format list in GetFormats, so
                // only a direct id lookup reaches it.
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.Vorbis, "Vorbis", "libvorbis", DefaultSettingsHelper.GetDefaultFramerates(), DefaultSettingsHelper.GetDefaultVideoBitrates(), DefaultSettingsHelper.GetDefaultResolutions(), 3, 35, 0));
                // DV takes its own framerate and resolution lists with a fixed bitrate, and like
                // the Rv entries it appears in no format list.
                codecs.Add(new VideoCodecDescriptor(VideoCodecId.Dv, "DV (Digital Video)", "dvvideo", DefaultSettingsHelper.GetDVFramerates(), new[] { Bitrate.Fixed }, DefaultSettingsHelper.GetDVResolutions(), 0, 0, 1));

                // Assigned once after the whole list is built, so later calls return this array
                // without rebuilding.
                videoCodecs = codecs.ToArray();
            }

            return videoCodecs;
        }
    }
}
