/*
 * The video part of a conversion profile: codec, resolution, bitrate and frame rate, plus the
 * fixed-resolution and deinterlace switches.
 */
namespace CYDANO.Shared.Data.Gui
{
    public class VideoSettings
    {
        /// <summary>
        /// Leaves Resolution, Bitrate and Framerate null, both switches false, and CodecId at the
        /// enum's first value.
        /// </summary>
        public VideoSettings()
        {
        }

        public VideoSettings(VideoCodecId codecId, Resolution resolution, Bitrate bitrate, Framerate framerate, bool fixedResolution, bool deinterlace)
        {
            CodecId = codecId;
            Resolution = resolution;
            Bitrate = bitrate;
            Framerate = framerate;
            FixedResolution = fixedResolution;
            Deinterlace = deinterlace;
        }

        public VideoCodecId CodecId { get; set; }

        public Resolution Resolution { get; set; }

        public Bitrate Bitrate { get; set; }

        public Framerate Framerate { get; set; }

        /// <summary>The resolution is taken as it is, not fitted to the source's aspect</summary>
        public bool FixedResolution { get; set; }

        /// <summary>
        /// Set from the constructor's deinterlace flag; false by default.
        /// </summary>
        public bool Deinterlace { get; set; }
    }
}
