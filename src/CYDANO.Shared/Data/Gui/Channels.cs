/*
 * A channel count, or the "same as source" marker, rendered either for ffmpeg or for a user.
 */
namespace CYDANO.Shared.Data.Gui
{
    public class Channels
    {
        public static readonly Channels SameAsSource = new Channels { IsSameAsSource = true };

        public static readonly Channels Stereo = new Channels(2);

        /// <summary>
        /// Value stays 0 unless it is set.
        /// </summary>
        public Channels()
        {
        }

        public Channels(int count)
        {
            Value = count;
        }

        public int Value { get; set; }

        public bool IsSameAsSource { get; set; }

        /// <summary>The count as ffmpeg takes it after -ac, or the name a user reads</summary>
        public string ToString(bool forFFMpeg)
        {
            if (IsSameAsSource)
                return "Same as source";

            // For example, Stereo gives "2" for ffmpeg and "2 channel(s)" for a user, while
            // SameAsSource gives "Same as source" either way.
            return forFFMpeg ? Value.ToString() : string.Format("{0} channel(s)", Value);
        }
    }
}
