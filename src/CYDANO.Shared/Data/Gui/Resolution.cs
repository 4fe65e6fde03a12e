/*
 * A frame size, or the "same as source" marker, with an optional display name.
 */
namespace CYDANO.Shared.Data.Gui
{
    public class Resolution
    {
        public static readonly Resolution SameAsSource = new Resolution { IsSameAsSource = true };

        public Resolution()
        {
        }

        public Resolution(int width, int height) : this(width, height, null)
        {
        }

        public Resolution(int width, int height, string name)
        {
            Width = width;
            Height = height;
            Name = name;
        }

        public int Width { get; set; }

        public int Height { get; set; }

        public string Name { get; set; }

        public bool IsSameAsSource { get; set; }

        /// <summary>The size as ffmpeg takes it after -s, or the name a user reads</summary>
        public string ToString(bool forFFMpeg)
        {
            if (IsSameAsSource)
                return "Same as source";

            // A width of 1280 and a height of 720 give "1280x720" for ffmpeg, and "1280x720 (HD)"
            // for a user when Name is "HD".
            string size = string.Format("{0}x{1}", Width, Height);
            return forFFMpeg || string.IsNullOrEmpty(Name) ? size : string.Format("{0} ({1})", size, Name);
        }
    }
}
