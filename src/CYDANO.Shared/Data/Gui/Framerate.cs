/*
 * A frame rate held as a rational, or the "same as source" marker, with an optional display name.
 */
namespace CYDANO.Shared.Data.Gui
{
    public class Framerate
    {
        public static readonly Framerate SameAsSource = new Framerate { IsSameAsSource = true };

        /// <summary>
        /// Leaves Value null; ToString reads Value.Num and Value.Den and so needs Value set.
        /// </summary>
        public Framerate()
        {
        }

        public Framerate(Rational value) : this(value, null)
        {
        }

        public Framerate(Rational value, string name)
        {
            Value = value;
            Name = name;
        }

        /// <summary>Frames a second</summary>
        public Rational Value { get; set; }

        public string Name { get; set; }

        public bool IsSameAsSource { get; set; }

        /// <summary>The rate as ffmpeg takes it after -r, or the name a user reads</summary>
        public string ToString(bool forFFMpeg)
        {
            if (IsSameAsSource)
                return "Same as source";

            // A whole rate prints without a denominator. Rational(25, 1) gives "25", and
            // Rational(30000, 1001) gives "30000/1001".
            string rate = Value.Den == 1 ? Value.Num.ToString() : string.Format("{0}/{1}", Value.Num, Value.Den);
            // The name is added only for users. Rate 24/1 named "Film" gives "24 (Film)" for a
            // user and "24" for ffmpeg; with a null or empty name both give "24".
            return forFFMpeg || string.IsNullOrEmpty(Name) ? rate : string.Format("{0} ({1})", rate, Name);
        }
    }
}
