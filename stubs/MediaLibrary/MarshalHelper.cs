// Stand-in for the MediaLibrary FFmpeg binding: reads FFmpeg 5.1 structures into the managed data classes.
using System;
using System.Runtime.InteropServices;
using MediaLibrary.AVLib;
using MediaLibrary.AVLib.Data;
using MediaLibrary.AVLib.Data.AVEnums;

namespace MediaLibrary.Helpers
{
    /// <summary>Field offsets are FFmpeg 5.1's (offsetof on LP64: x86-64 and arm64).</summary>
    public class MarshalHelper
    {
        [DllImport(AVLibInterop.AVCodecLib)]
        private static extern IntPtr avcodec_find_decoder(int codecId);

        [DllImport(AVLibInterop.AVCodecLib)]
        private static extern IntPtr avcodec_get_name(int codecId);

        public static AVPacket PtrToAVPacket(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) throw new ArgumentNullException("ptr");

            // The fields callers read, one by one: the memory behind ptr may hold only the 104 native bytes.
            var packet = new AVPacket();
            packet.pts = Marshal.ReadInt64(ptr, 8);
            packet.dts = Marshal.ReadInt64(ptr, 16);
            packet.size = Marshal.ReadInt32(ptr, 32);
            packet.stream_index = Marshal.ReadInt32(ptr, 36);
            packet.duration = Marshal.ReadInt64(ptr, 64);
            packet.convergence_duration = 0;
            return packet;
        }

        public static AVInputFormat PtrToAVInputFormat(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) throw new ArgumentNullException("ptr");

            var format = new AVInputFormat();
            format.name = ReadString(ptr, 0);
            format.long_name = ReadString(ptr, 8);
            format.flags = Marshal.ReadInt32(ptr, 16);
            return format;
        }

        public static AVMetadataTag PtrToAVMetadataTag(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) throw new ArgumentNullException("ptr");

            var tag = new AVMetadataTag();
            tag.key = ReadString(ptr, 0);
            tag.value = ReadString(ptr, 8);
            return tag;
        }

        public static AVStream PtrToAVStream(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) throw new ArgumentNullException("ptr");

            var stream = new AVStream();
            stream.index = Marshal.ReadInt32(ptr, 0);
            stream.id = Marshal.ReadInt32(ptr, 4);
            stream.time_base = ReadRational(ptr, 16);
            stream.start_time = Marshal.ReadInt64(ptr, 24);
            stream.duration = Marshal.ReadInt64(ptr, 32);
            stream.nb_frames = Marshal.ReadInt64(ptr, 40);
            stream.metadata = Marshal.ReadIntPtr(ptr, 64);
            stream.avg_frame_rate = ReadRational(ptr, 72);
            stream.r_frame_rate = ReadRational(ptr, 200);
            stream.codec = Marshal.ReadIntPtr(ptr, 208); // codecpar
            return stream;
        }

        /// <summary>Reads a codec context from an AVCodecParameters* (AVStream.codec of the stand-in).</summary>
        public static AVCodecContext PtrToAVCodecContext(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) throw new ArgumentNullException("ptr");

            var context = new AVCodecContext();
            context.codec_type = (AVMediaType)Marshal.ReadInt32(ptr, 0);
            context.codec_id = Marshal.ReadInt32(ptr, 4);
            context.codec_tag = (uint)Marshal.ReadInt32(ptr, 8);
            context.codec = avcodec_find_decoder(context.codec_id);
            context.codec_name = Marshal.PtrToStringUTF8(avcodec_get_name(context.codec_id));
            context.time_base = new AVRational(0, 0);
            context.bit_rate = (int)Math.Clamp(Marshal.ReadInt64(ptr, 32), int.MinValue, int.MaxValue);
            context.width = Marshal.ReadInt32(ptr, 56);
            context.height = Marshal.ReadInt32(ptr, 60);
            context.sample_aspect_ratio = ReadRational(ptr, 64);
            context.has_b_frames = Marshal.ReadInt32(ptr, 96); // video_delay
            context.pix_fmt = context.codec_type == AVMediaType.AVMEDIA_TYPE_VIDEO
                ? (PixelFormat)Marshal.ReadInt32(ptr, 28) // format
                : PixelFormat.AV_PIX_FMT_NONE;
            context.sample_rate = Marshal.ReadInt32(ptr, 116);
            context.channels = Marshal.ReadInt32(ptr, 148); // ch_layout.nb_channels
            return context;
        }

        public static AVCodec PtrToAVCodec(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) throw new ArgumentNullException("ptr");

            var codec = new AVCodec();
            codec.name = ReadString(ptr, 0);
            codec.long_name = ReadString(ptr, 8);
            return codec;
        }

        private static string ReadString(IntPtr ptr, int offset)
        {
            return Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(ptr, offset));
        }

        private static AVRational ReadRational(IntPtr ptr, int offset)
        {
            return new AVRational(Marshal.ReadInt32(ptr, offset), Marshal.ReadInt32(ptr, offset + 4));
        }
    }
}
