namespace CYDANO.Shared.Data.Gui
{
    /// <summary>
    /// The catalogue's entry for a video codec. The library reads its id and its encoder's name;
    /// the choices of settings it is given are the GUI's.
    /// </summary>
    public class VideoCodecDescriptor
    {
        public VideoCodecDescriptor(VideoCodecId id, string name)
        {
            Id = id;
        }

        public VideoCodecDescriptor(VideoCodecId id, string name, string shortName, Framerate[] framerates, Bitrate[] bitrates, Resolution[] resolutions, Framerate defaultFramerate, Bitrate defaultBitrate, Resolution defaultResolution)
            : this(id, name)
        {
            ShortName = shortName;
        }

        public VideoCodecDescriptor(VideoCodecId id, string name, string shortName, Framerate[] framerates, Bitrate[] bitrates, Resolution[] resolutions, int defaultFramerateIndex, int defaultBitrateIndex, int defaultResolutionIndex)
            : this(id, name, shortName, framerates, bitrates, resolutions, framerates[defaultFramerateIndex], bitrates[defaultBitrateIndex], resolutions[defaultResolutionIndex])
        {
        }

        public VideoCodecId Id { get; private set; }

        /// <summary>The encoder's name as ffmpeg takes it after -vcodec; null for the special entries</summary>
        public string ShortName { get; private set; }
    }
}
