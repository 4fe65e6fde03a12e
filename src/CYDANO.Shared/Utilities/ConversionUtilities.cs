using System;
using CYDANO.Shared.Data.Gui;
using MediaLibrary.AVLib;

namespace CYDANO.Shared.Utilities
{
    /// <summary>
    /// Rules that fit the user's conversion settings to the source
    /// </summary>
    public class ConversionUtilities
    {
        /// <summary>
        /// The video's bits a second as the file's container states it: the container's bitrate less its audio's.
        /// 0 where the file has no video or states no bitrate.
        /// </summary>
        public static int GetVideoBitrate(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("fileName");

            AVLibContext context = new AVLibContext(fileName);
            try
            {
                long bitrate = context.HasVideoStream ? context.GetFormatContext().bit_rate : 0;
                if (bitrate > 0 && context.HasAudioStream)
                    bitrate -= context.GetAudioCodecContext().bit_rate;

                return bitrate > 0 ? (int)Math.Min(bitrate, int.MaxValue) : 0;
            }
            finally
            {
                context.Close();
            }
        }

        /// <summary>True when the second is known and the first exceeds it</summary>
        public static bool IsFirstBitrateBigger(double first, double second)
        {
            return second > 0 && first > second;
        }

        /// <summary>True when the second is known and the first exceeds it</summary>
        public static bool IsFirstAudioBitrateBigger(int first, int second)
        {
            return second > 0 && first > second;
        }

        /// <summary>True when the first is wider or taller</summary>
        public static bool IsFirstResolutionBigger(Resolution first, Resolution second)
        {
            if (first == null)
                throw new ArgumentNullException("first");
            if (second == null)
                throw new ArgumentNullException("second");

            return first.Width > second.Width || first.Height > second.Height;
        }

        /// <summary>The source's picture scaled to fit inside the target's box, keeping the source's aspect, each side even</summary>
        public static Resolution AdjustResolution(Resolution target, Resolution source)
        {
            if (target == null)
                throw new ArgumentNullException("target");
            if (source == null)
                throw new ArgumentNullException("source");

            double scale = Math.Min((double)target.Width / source.Width, (double)target.Height / source.Height);
            return new Resolution(ToEven(source.Width * scale), ToEven(source.Height * scale));
        }

        private static int ToEven(double size)
        {
            return Math.Max(2, (int)(size / 2) * 2);
        }
    }
}
