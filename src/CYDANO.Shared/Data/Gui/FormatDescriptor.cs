namespace CYDANO.Shared.Data.Gui
{
    /// <summary>
    /// The catalogue's entry for an output format
    /// </summary>
    public class FormatDescriptor
    {
        public FormatDescriptor(FormatId id, string name, string shortName, string[] extensions, AudioCodecId[] supportedAudioCodecs, VideoCodecId[] supportedVideoCodecs, int defaultExtensionIndex, int defaultAudioCodecIndex, int defaultVideoCodecIndex)
        {
            Id = id;
            Name = name;
            ShortName = shortName;
            Extensions = extensions;
            SupportedAudioCodecs = supportedAudioCodecs;
            SupportedVideoCodecs = supportedVideoCodecs;
            DefaultExtensionIndex = defaultExtensionIndex;
            DefaultAudioCodecIndex = defaultAudioCodecIndex;
            DefaultVideoCodecIndex = defaultVideoCodecIndex;
        }

        public FormatId Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>The format's name as ffmpeg takes it after -f</summary>
        public string ShortName { get; private set; }

        public string[] Extensions { get; private set; }

        public AudioCodecId[] SupportedAudioCodecs { get; private set; }

        /// <summary>Null for an audio-only format</summary>
        public VideoCodecId[] SupportedVideoCodecs { get; private set; }

        public int DefaultExtensionIndex { get; private set; }

        public int DefaultAudioCodecIndex { get; private set; }

        public int DefaultVideoCodecIndex { get; private set; }
    }
}
