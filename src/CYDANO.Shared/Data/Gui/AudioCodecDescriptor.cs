namespace CYDANO.Shared.Data.Gui
{
    /// <summary>
    /// The catalogue's entry for an audio codec. The library reads its id and its encoder's name;
    /// the choices of settings it is given are the GUI's.
    /// </summary>
    public class AudioCodecDescriptor
    {
        public AudioCodecDescriptor(AudioCodecId id, string name)
        {
            Id = id;
        }

        public AudioCodecDescriptor(AudioCodecId id, string name, string shortName, SampleRate[] sampleRates, Bitrate[] bitrates, Channels[] channels, SampleRate defaultSampleRate, Bitrate defaultBitrate, Channels defaultChannels)
            : this(id, name)
        {
            ShortName = shortName;
        }

        public AudioCodecDescriptor(AudioCodecId id, string name, string shortName, SampleRate[] sampleRates, Bitrate[] bitrates, Channels[] channels, int defaultSampleRateIndex, int defaultBitrateIndex, int defaultChannelsIndex)
            : this(id, name, shortName, sampleRates, bitrates, channels, sampleRates[defaultSampleRateIndex], bitrates[defaultBitrateIndex], channels[defaultChannelsIndex])
        {
        }

        public AudioCodecId Id { get; private set; }

        /// <summary>The encoder's name as ffmpeg takes it after -acodec; null for the special entries</summary>
        public string ShortName { get; private set; }
    }
}
