namespace CYDANO.Shared.Data.Gui
{
    /// <summary>
    /// The catalogue's entry for an output format. The library reads its id, its ffmpeg name, its extensions
    /// and its video codecs; the other choices it is given are the GUI's.
    /// </summary>
    public class FormatDescriptor
    {
        public FormatDescriptor(FormatId id, string name, string shortName, string[] extensions, AudioCodecId[] supportedAudioCodecs, VideoCodecId[] supportedVideoCodecs, int defaultExtensionIndex, int defaultAudioCodecIndex, int defaultVideoCodecIndex)
        {
            Id = id;
            ShortName = shortName;
            Extensions = extensions;
            SupportedVideoCodecs = supportedVideoCodecs;
            DefaultExtensionIndex = defaultExtensionIndex;
        }

        public FormatId Id { get; private set; }

        /// <summary>The format's name as ffmpeg takes it after -f</summary>
        public string ShortName { get; private set; }

        public string[] Extensions { get; private set; }

        /// <summary>Null for an audio-only format</summary>
        public VideoCodecId[] SupportedVideoCodecs { get; private set; }

        public int DefaultExtensionIndex { get; private set; }
    }
}
