/*
 * Maps a PresetType to a fixed encoder option string written in command-line form. The strings are
 * constants, and GetPresetString is a plain switch over the enum that returns them unchanged.
 */
using System;

namespace CYDANO.Business.Helpers
{
    public class PresetHelper
    {
        /// <summary>
        /// Each member has exactly one string below. A new member also needs a matching case in
        /// GetPresetString; without one, that method throws for it.
        /// </summary>
        public enum PresetType
        {
            Default,
            H264Ultrafast,
            H264Fast,
            H264iPadOptimized,
            DVPixelFormatFix,
            MpegFormatBufSizeFix,
        }

        /// <summary>
        /// The H264 strings and DEFAULT_STR differ in settings such as -coder, -subq, -refs, -bf
        /// and -trellis. Ultrafast uses the lowest values, for example -subq 0, -bf 0 and -refs 1,
        /// while Fast uses -subq 6, -bf 3 and -refs 2.
        /// </summary>
        private const string H264Ultrafast = "-coder 0 -flags -loop -cmp +chroma -partitions -parti8x8-parti4x4-partp8x8-partb8x8 -me_method dia -subq 0 -me_range 16 -g 250 -keyint_min 25 -sc_threshold 0 -i_qfactor 0.71 -b_strategy 0 -qcomp 0.6 -qmin 10 -qmax 51 -qdiff 4 -bf 0 -refs 1 -directpred 1 -trellis 0 -flags2 -bpyramid-mixed_refs-wpred-dct8x8+fastpskip-mbtree -wpredp 0 -aq_mode 0 -rc_lookahead 0";
        private const string H264Fast = "-coder 1 -flags +loop -cmp +chroma -partitions +parti8x8+parti4x4+partp8x8+partb8x8 -me_method hex -subq 6 -me_range 16 -g 250 -keyint_min 25 -sc_threshold 40 -i_qfactor 0.71 -b_strategy 1 -qcomp 0.6 -qmin 10 -qmax 51 -qdiff 4 -bf 3 -refs 2 -directpred 1 -trellis 1 -flags2 +bpyramid+mixed_refs+wpred+dct8x8+fastpskip -wpredp 2 -rc_lookahead 30";
        private const string H264iPadOpt = @"-flags +loop+mv4 -cmp 256 -partitions +parti4x4+partp8x8+partb8x8 -subq 0 -trellis 0 -refs 1 -coder 0 -me_range 16 -keyint_min 25 -sc_threshold 0 -i_qfactor 0.71 -rc_eq blurCplx^(1-qComp) -qcomp 0.6 -qmin 10 -qmax 51 -qdiff 4";
        /// <summary>
        /// These two single-option strings end in a space, while the longer strings do not; any
        /// code that joins them must allow for that.
        /// </summary>
        private const string DVPixelFormatFix = "-pix_fmt yuv411p ";
        private const string MpegFormatBufSizeFix = "-bufsize 100000k ";
        private const string DEFAULT_STR = "-flags +loop -cmp +chroma -partitions -parti8x8-parti4x4-partp8x8-partp4x4-partb8x8 -me_method dia -subq 0 -trellis 0 -refs 1 -coder 0 -me_range 16 -g 250 -keyint_min 25 -sc_threshold 40 -i_qfactor 0.71 -qcomp 0.6 -qmin 10 -qmax 51 -qdiff 4 -directpred 1 -flags2 +fastpskip -cqp 0";

        public static string GetPresetString(PresetType presetType)
        {
            switch (presetType)
            {
                case PresetType.H264Ultrafast:
                    return H264Ultrafast;

                case PresetType.H264Fast:
                    return H264Fast;

                case PresetType.H264iPadOptimized:
                    return H264iPadOpt;

                case PresetType.DVPixelFormatFix:
                    return DVPixelFormatFix;

                case PresetType.MpegFormatBufSizeFix:
                    return MpegFormatBufSizeFix;

                case PresetType.Default:
                    return DEFAULT_STR;

                default:
                    // Reached for an integer cast to PresetType that names no member; the message
                    // includes that value.
                    throw new InvalidOperationException(string.Format("Unexpected presetType: {0}", presetType));
            }
        }
    }
}
