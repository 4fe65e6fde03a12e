// Stand-in for the MediaLibrary FFmpeg binding: managed copies of the FFmpeg structures callers read.
using System;
using System.Runtime.InteropServices;
using MediaLibrary.AVLib.Data.AVEnums;

namespace MediaLibrary.AVLib.Data
{
    [StructLayout(LayoutKind.Sequential)]
    public struct AVRational
    {
        public int num;
        public int den;

        public AVRational(int num, int den)
        {
            this.num = num;
            this.den = den;
        }
    }

    /// <summary>
    /// FFmpeg 5.1's AVPacket (104 bytes, field for field), followed by the FFmpeg 0.6 field
    /// convergence_duration, which FFmpeg 5 no longer has (always 0).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AVPacket
    {
        public IntPtr buf;
        public long pts;
        public long dts;
        public IntPtr data;
        public int size;
        public int stream_index;
        public int flags;
        public IntPtr side_data;
        public int side_data_elems;
        public long duration;
        public long pos;
        public IntPtr opaque;
        public IntPtr opaque_ref;
        public AVRational time_base;
        public long convergence_duration;
    }

    public class AVFormatContext
    {
        public string filename;
        public IntPtr iformat;
        public int nb_streams;
        public IntPtr[] streams;
        public long start_time;
        public long duration;
        public long file_size;
        public long bit_rate;
        public IntPtr metadata;
    }

    public class AVInputFormat
    {
        public string name;
        public string long_name;
        public int flags;
    }

    public class AVCodec
    {
        public string name;
        public string long_name;
    }

    public class AVMetadataTag
    {
        public string key;
        public string value;
    }

    public class AVStream
    {
        public int index;
        public int id;

        /// <summary>The stream's codecpar (AVCodecParameters*): FFmpeg 5 has no AVStream.codec.</summary>
        public IntPtr codec;

        public AVRational time_base;
        public AVRational r_frame_rate;
        public AVRational avg_frame_rate;
        public long start_time;
        public long duration;
        public long nb_frames;
        public IntPtr metadata;
    }

    /// <summary>The FFmpeg 0.6 codec context fields, filled from FFmpeg 5.1's AVCodecParameters.</summary>
    public class AVCodecContext
    {
        public IntPtr codec;
        public AVMediaType codec_type;
        public int codec_id;
        public uint codec_tag;
        public string codec_name;
        public AVRational time_base;
        public int width;
        public int height;
        public int has_b_frames;
        public AVRational sample_aspect_ratio;
        public PixelFormat pix_fmt;
        public int sample_rate;
        public int channels;
        public int bit_rate;
    }
}
