/*
 * An immutable wrapper around a quality level. The nested enum lists the levels, and Undefined
 * marks an unknown one.
 */
namespace CYDANO.Shared.Data.MovieFinder
{
    public class MovieQuality
    {
        public enum MovieQualityType
        {
            MaximumQuality,
            HighQuality,
            MediumQuality,
            LowQuality,
            Flv,
            Undefined
        }

        /// <summary>
        /// A single shared instance for the undefined level; it is read-only, so sharing it is
        /// harmless.
        /// </summary>
        public static readonly MovieQuality UndefidenQuality = new MovieQuality(MovieQualityType.Undefined);

        private readonly MovieQualityType quality;

        public MovieQuality(MovieQualityType quality)
        {
            this.quality = quality;
        }

        public MovieQualityType Quality
        {
            get { return quality; }
        }
    }
}
