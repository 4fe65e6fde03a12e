/*
 * Holds fixed option lists of resolutions, frame rates, sample rates, channel counts and bitrates.
 * The static constructor builds them once, and getter methods hand them out. Codec-specific lists
 * (H.263, H.261, MPEG-1/2, MP2, DV) are narrower subsets of the defaults. Every list except
 * DVFramerates starts with a SameAsSource entry. Each getter returns the same array instance on
 * every call, so a change one caller makes to an element is seen by every later caller.
 */
using System.Collections.Generic;
using CYDANO.Shared.Data.Gui;

namespace CYDANO.Business.Helpers
{
    public class DefaultSettingsHelper
    {
        private static readonly Resolution[] DefaultResolutions;
        private static readonly Resolution[] H263Resolutions;
        private static readonly Resolution[] H261Resolutions;
        private static readonly Framerate[] DefaultFramerates;
        private static readonly Framerate[] Mpeg12Framerates;
        private static readonly Framerate[] H263Framerates;
        private static readonly SampleRate[] DefaultSamplerates;
        private static readonly SampleRate[] Mp2Samplerates;
        private static readonly Channels[] DefaultChannels;
        private static readonly Bitrate[] DefaultVideoBitrates;
        private static readonly Bitrate[] DefaultAudioBitrates;
        private static readonly Framerate[] DVFramerates;
        private static readonly Resolution[] DVResolutions;
        /// <summary>
        /// Runs once, before the first getter call, so every array below is filled before any
        /// getter can return it.
        /// </summary>
        static DefaultSettingsHelper()
        {
            #region DefaultResolutions
            // Each entry pairs a width and height with a short name. The same size can appear
            // under several names, such as 352x240 as qntsc, film and ntsc-film, and the name wxga
            // is used for both 1280x800 and 1366x768, so a lookup by size or by name can match
            // more than one entry.
            DefaultResolutions = new Resolution[]{
			    Resolution.SameAsSource,
			    new Resolution( 720, 480, "ntsc" ),
			    new Resolution( 720, 576, "pal" ),
			    new Resolution( 352, 240, "qntsc" ),
			    new Resolution( 352, 288, "qpal" ),
			    new Resolution( 640, 480, "sntsc" ),
			    new Resolution( 768, 576, "spal" ),
			    new Resolution( 352, 240, "film" ),
			    new Resolution( 352, 240, "ntsc-film" ),
			    new Resolution( 852, 480, "hd480" ),
			    new Resolution( 1280, 720, "hd720" ),
			    new Resolution( 1920, 1080, "hd1080" ),
			    new Resolution( 128, 96, "sqcif" ),
			    new Resolution( 176, 144, "qcif" ),
			    new Resolution( 352, 288, "cif" ),
			    new Resolution( 704, 576, "4cif" ),
			    new Resolution( 1408, 1152, "16cif" ),
			    new Resolution( 160, 120, "qqvga" ),
			    new Resolution( 320, 240, "qvga" ),
			    new Resolution( 480, 320, "hvga" ),
			    new Resolution( 640, 480, "vga" ),
			    new Resolution( 800, 600, "svga" ),
			    new Resolution( 960, 640, "dvga" ),
			    new Resolution( 1024, 768, "xga" ),
			    new Resolution( 1600, 1200, "uxga" ),
			    new Resolution( 2048, 1536, "qxga" ),
			    new Resolution( 1280, 1024, "sxga" ),
			    new Resolution( 2560, 2048, "qsxga" ),
			    new Resolution( 5120, 4096, "hsxga" ),
			    new Resolution( 800, 480, "wvga" ),
			    new Resolution( 1024, 600, "wsvga" ),
			    new Resolution( 1280, 800, "wxga" ),
			    new Resolution( 1366, 768, "wxga" ),
			    new Resolution( 1600, 1024, "wsxga" ),
			    new Resolution( 1920, 1200, "wuxga" ),
			    new Resolution( 2560, 1600, "woxga" ),
			    new Resolution( 3200, 2048, "wqsxga" ),
			    new Resolution( 3840, 2400, "wquxga" ),
			    new Resolution( 6400, 4096, "whsxga" ),
			    new Resolution( 7680, 4800, "whuxga" ),
			    new Resolution( 320, 200, "cga" ),
			    new Resolution( 640, 350, "ega" )
				};
            #endregion
            #region H263Resolutions
            // Only the five sizes from sqcif to 16cif, taken from the default list.
            H263Resolutions = new Resolution[]{
			    Resolution.SameAsSource,
			    new Resolution( 128, 96, "sqcif" ),
			    new Resolution( 176, 144, "qcif" ),
			    new Resolution( 352, 288, "cif" ),
			    new Resolution( 704, 576, "4cif" ),
			    new Resolution( 1408, 1152, "16cif" )
				};
            #endregion
            #region H261Resolutions
            // Only qcif and cif.
            H261Resolutions = new Resolution[] { 
			    Resolution.SameAsSource,
			    new Resolution( 176, 144, "qcif" ),
			    new Resolution( 352, 288, "cif" )
				};
            #endregion
            #region DefaultFramerates
            // Rates are kept as rationals so the NTSC rates stay exact: 30000/1001 is about 29.97
            // rather than a rounded decimal. The optional text names the resolution presets from
            // the list above that share that rate.
            DefaultFramerates = new Framerate[] {
			    Framerate.SameAsSource,
			    new Framerate( new Rational( 24000, 1001 ), "ntsc-film" ),
			    new Framerate( new Rational( 24, 1 ), "film" ),
			    new Framerate( new Rational( 25, 1 ), "pal, qpal, spal" ),
			    new Framerate( new Rational( 30000, 1001 ), "ntsc, qntsc, sntsc" ),
			    new Framerate( new Rational( 30, 1 ) ),
			    new Framerate( new Rational( 50, 1 ) ),
			    new Framerate( new Rational( 60000, 1001 ) ),
			    new Framerate( new Rational( 60, 1 ) ),
			    new Framerate( new Rational( 5, 1 ) ),
			    new Framerate( new Rational( 10, 1 ) ),
			    new Framerate( new Rational( 12, 1 ) ),
			    new Framerate( new Rational( 15, 1 ) )
			};
            #endregion
            #region MPEG12Framerates
            // The default list without 5, 10, 12 and 15.
            Mpeg12Framerates = new Framerate[] {
                Framerate.SameAsSource,
			    new Framerate( new Rational( 24000, 1001 ), "ntsc-film" ),
			    new Framerate( new Rational( 24, 1 ), "film" ),
			    new Framerate( new Rational( 25, 1 ), "pal, qpal, spal" ),
			    new Framerate( new Rational( 30000, 1001 ), "ntsc, qntsc, sntsc" ),
			    new Framerate( new Rational( 30, 1 ) ),
			    new Framerate( new Rational( 50, 1 ) ),
			    new Framerate( new Rational( 60000, 1001 ) ),
			    new Framerate( new Rational( 60, 1 ) )
			};
            #endregion
            #region H263Framerates
            // Includes rates not in the default list, such as 12000/1001 (about 11.99) and 25/2
            // (12.5).
            H263Framerates = new Framerate[]{
			    Framerate.SameAsSource,
			    new Framerate( new Rational( 12000, 1001 ) ),
			    new Framerate( new Rational( 25, 2 ) ),
			    new Framerate( new Rational( 15000, 1001 ) ),
			    new Framerate( new Rational( 15, 1 ) ),
			    new Framerate( new Rational( 24000, 1001 ) ),
			    new Framerate( new Rational( 25, 1 ) ),
			    new Framerate( new Rational( 30000, 1001 ) ),
			    new Framerate( new Rational( 30, 1 ) )
			};
            #endregion
            #region DefaultSamplerates
            // Values run from 8000 to 48000 in increasing order.
            DefaultSamplerates = new SampleRate[]{
			    SampleRate.SameAsSource,
			    new SampleRate( 8000 ),
			    new SampleRate( 11025 ),
			    new SampleRate( 12000 ),
			    new SampleRate( 16000 ),
			    new SampleRate( 22050 ),
			    new SampleRate( 24000 ),
			    new SampleRate( 32000 ),
			    new SampleRate( 44100 ),
			    new SampleRate( 48000 ),
			};
            #endregion
            #region Mp2Sampleraes
            // The default list without 8000, 11025 and 12000.
            Mp2Samplerates = new SampleRate[] {
			    SampleRate.SameAsSource,
			    new SampleRate( 16000 ),
			    new SampleRate( 22050 ),
			    new SampleRate( 24000 ),
			    new SampleRate( 32000 ),
			    new SampleRate( 44100 ),
			    new SampleRate( 48000 ),
			};
            #endregion
            #region DefaultChannels
            // Offers 1, 2 or 6 channels.
            DefaultChannels = new Channels[]{
			    Channels.SameAsSource,
			    new Channels( 1 ),
			    new Channels( 2 ),
			    new Channels( 6 ),
			 };
            #endregion
            #region DefaultVideoBitrates
            // Nine fixed values, followed by a generated series that the loop below appends.
            List<Bitrate> BitratesList = new List<Bitrate>();
            BitratesList.AddRange( new Bitrate[]
			   {
				    Bitrate.SameAsSource,
				    new Bitrate( 64 ),
				    new Bitrate( 75 ),
				    new Bitrate( 85 ),
				    new Bitrate( 96 ),
				    new Bitrate( 128 ),
				    new Bitrate( 144 ),
				    new Bitrate( 160 ),
				    new Bitrate( 192 )
			   } );
            // Each pass adds 192 + i*48, with a step for i that widens as i grows: 2 below 50, 8
            // below 100, 16 below 200, then 32. For example, i=1 gives 240, i=49 gives 2544 and
            // i=51 gives 2640, and the last pass, i=491, gives 23760. That makes 48 generated
            // values in increasing order, all above 192.
            for( int i=1; i<500; )
            {
                Bitrate Bitrate = new Bitrate( 192 + i * 48 );
                BitratesList.Add( Bitrate );
                // The step is chosen from the value of i before the increment, so i moves 49→51,
                // 99→107 and 187→203.
                if( i < 50 )
                    i += 2;
                else if( i < 100 )
                    i += 8;
                else if( i < 200 )
                    i += 16;
                else
                    i += 32;
            }
            // Fixes the list as an array: 9 fixed plus 48 generated values, 57 entries in all.
            DefaultVideoBitrates = BitratesList.ToArray();
            #endregion
            #region DefaultAudioBitrates
            // A fixed increasing list from 32 to 512.
            DefaultAudioBitrates = new Bitrate[]{
			    Bitrate.SameAsSource,
			    new Bitrate( 32 ),
			    new Bitrate( 48 ),
			    new Bitrate( 56 ),
			    new Bitrate( 64 ),
			    new Bitrate( 96 ),
			    new Bitrate( 112 ),
			    new Bitrate( 128 ),
			    new Bitrate( 160 ),
			    new Bitrate( 192 ),
			    new Bitrate( 224 ),
			    new Bitrate( 256 ),
			    new Bitrate( 320 ),
			    new Bitrate( 384 ),
			    new Bitrate( 512 )
			};
            #endregion
            #region DVFramerates
            // The only list without a SameAsSource entry, so DV output always uses 25 or
            // 30000/1001.
            DVFramerates= new Framerate[]{
			    new Framerate( new Rational( 25, 1 ) ),
			    new Framerate( new Rational( 30000, 1001 ) )
			};
            #endregion
            #region DVResolutions
            // Limited to the ntsc (720x480) and pal (720x576) sizes from the default list.
            DVResolutions= new Resolution[]{
			    Resolution.SameAsSource,
			    new Resolution( 720, 480, "ntsc" ),
			    new Resolution( 720, 576, "pal" )
			};
            #endregion
        }

        public static Resolution[] GetDefaultResolutions()
        {
            return DefaultResolutions;
        }

        public static Resolution[] GetH263Resolutions()
        {
            return H263Resolutions;
        }

        public static Resolution[] GetH261Resolutions()
        {
            return H261Resolutions;
        }

        public static Framerate[] GetDefaultFramerates()
        {
            return DefaultFramerates;
        }

        public static Framerate[] GetH263Framerates()
        {
            return H263Framerates;
        }

        public static Framerate[] GetMpeg12Framerates()
        {
            return Mpeg12Framerates;
        }

        public static SampleRate[] GetDefaultSamplerates()
        {
            return DefaultSamplerates;
        }

        public static SampleRate[] GetMp2Samplerates()
        {
            return Mp2Samplerates;
        }

        public static Channels[] GetDefaultChannels()
        {
            return DefaultChannels;
        }

        /// <summary>
        /// Returns the 57-entry array built in the static constructor.
        /// </summary>
        public static Bitrate[] GetDefaultVideoBitrates()
        {
            return DefaultVideoBitrates;
        }

        public static Bitrate[] GetDefaultAudioBitrates()
        {
            return DefaultAudioBitrates;
        }

        public static Framerate[] GetDVFramerates()
        {
            // Its two entries are both explicit rates; there is no SameAsSource choice.
            return DVFramerates;
        }

        public static Resolution[] GetDVResolutions()
        {
            return DVResolutions;
        }

    }
}
