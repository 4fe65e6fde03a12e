/*
 * The complete settings of one conversion: the output format, the video and audio parts, and the
 * other settings.
 */
namespace CYDANO.Shared.Data.Gui
{
    public class ConvertationSettings
    {
        /// <summary>
        /// Both constructors end up here, since the second chains to this one, so OtherSettings is
        /// never left null by construction. VideoSettings and AudioSettings stay null until they
        /// are set.
        /// </summary>
        public ConvertationSettings()
        {
            OtherSettings = new OtherSettings();
        }

        public ConvertationSettings(FormatId formatId, VideoSettings videoSettings, AudioSettings audioSettings) : this()
        {
            FormatId = formatId;
            VideoSettings = videoSettings;
            AudioSettings = audioSettings;
        }

        public FormatId FormatId { get; set; }

        public VideoSettings VideoSettings { get; set; }

        public AudioSettings AudioSettings { get; set; }

        public OtherSettings OtherSettings { get; set; }

        /// <summary>A web source is only downloaded</summary>
        public bool SkipConvertation { get; set; }
    }
}
