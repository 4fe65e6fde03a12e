// Stand-in for the MediaLibrary FFmpeg binding: the FFmpeg functions callers use, mapped onto FFmpeg 5.1.
using System;
using System.Runtime.InteropServices;
using MediaLibrary.AVLib.Data;

namespace MediaLibrary.AVLib
{
    public static class AVLibInterop
    {
        internal const string AVFormatLib = "libavformat.so.59";
        internal const string AVCodecLib = "libavcodec.so.59";
        internal const string AVUtilLib = "libavutil.so.57";

        // sizeof(AVPacket) in FFmpeg 5.1; the managed AVPacket has one more field after these bytes.
        private const int NativePacketSize = 104;

        // AV_FOURCC_MAX_STRING_SIZE
        private const int FourccBufferSize = 32;

        private static readonly byte[] BlankPacket = new byte[NativePacketSize];

        [DllImport(AVFormatLib, EntryPoint = "av_read_frame")]
        private static extern int native_av_read_frame(IntPtr formatContext, IntPtr packet);

        [DllImport(AVUtilLib, EntryPoint = "av_fourcc_make_string")]
        private static extern IntPtr av_fourcc_make_string([Out] byte[] buffer, uint fourcc);

        /// <summary>
        /// Reads the next packet into a packet whose memory may be uninitialized: FFmpeg 5.1 needs
        /// a blank packet, so it is zeroed and given the defaults first.
        /// </summary>
        public static int av_read_frame(IntPtr formatContext, IntPtr packet)
        {
            if (formatContext == IntPtr.Zero) throw new ArgumentNullException("formatContext");
            if (packet == IntPtr.Zero) throw new ArgumentNullException("packet");

            Marshal.Copy(BlankPacket, 0, packet, NativePacketSize);
            // On a zeroed packet this only sets the defaults (pts/dts = AV_NOPTS_VALUE, pos = -1, time_base = 0/1).
            av_free_packet(packet);
            return native_av_read_frame(formatContext, packet);
        }

        /// <summary>FFmpeg 5's av_packet_unref.</summary>
        [DllImport(AVCodecLib, EntryPoint = "av_packet_unref")]
        public static extern void av_free_packet(IntPtr packet);

        /// <summary>FFmpeg 5's av_dict_get (flag 2 is AV_DICT_IGNORE_SUFFIX).</summary>
        [DllImport(AVUtilLib, EntryPoint = "av_dict_get")]
        public static extern IntPtr av_metadata_get(IntPtr dictionary, string key, IntPtr previous, int flags);

        /// <summary>Writes the tag's characters (as av_fourcc_make_string gives them) as a NUL-terminated string.</summary>
        public static void av_get_codec_tag_string(IntPtr buffer, int size, uint codec_tag)
        {
            if (buffer == IntPtr.Zero) throw new ArgumentNullException("buffer");
            if (size <= 0) throw new ArgumentOutOfRangeException("size");

            var tag = new byte[FourccBufferSize];
            av_fourcc_make_string(tag, codec_tag);
            int length = Array.IndexOf(tag, (byte)0);
            if (length < 0) length = FourccBufferSize - 1;
            length = Math.Min(length, size - 1);
            Marshal.Copy(tag, 0, buffer, length);
            Marshal.WriteByte(buffer, length, 0);
        }

        [DllImport(AVUtilLib)]
        public static extern int av_reduce(ref int dstNum, ref int dstDen, long num, long den, long max);

        [DllImport(AVCodecLib)]
        public static extern int av_get_bits_per_sample(int codec_id);

        [DllImport(AVUtilLib)]
        public static extern long av_rescale_q(long a, AVRational bq, AVRational cq);
    }
}
