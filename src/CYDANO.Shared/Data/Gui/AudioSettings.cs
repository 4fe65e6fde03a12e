/*
 * The audio part of a conversion profile: the codec plus bitrate, sample rate and channels.
 */
namespace CYDANO.Shared.Data.Gui
{
    public class AudioSettings
    {
        /// <summary>
        /// Leaves Bitrate, SampleRate and Channels null and CodecId at NoAudioStream, the enum's
        /// first value.
        /// </summary>
        public AudioSettings()
        {
        }

        public AudioSettings(AudioCodecId codecId, Bitrate bitrate, SampleRate sampleRate, Channels channels)
        {
            CodecId = codecId;
            Bitrate = bitrate;
            SampleRate = sampleRate;
            Channels = channels;
        }

        public AudioCodecId CodecId { get; set; }

        public Bitrate Bitrate { get; set; }

        public SampleRate SampleRate { get; set; }

        public Channels Channels { get; set; }
    }
}
