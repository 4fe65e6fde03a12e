// Stand-in for the MediaLibrary FFmpeg binding: an opened media file (AVFormatContext) and its streams.
using System;
using System.IO;
using System.Runtime.InteropServices;
using MediaLibrary.AVLib.Data;
using MediaLibrary.AVLib.Data.AVEnums;
using MediaLibrary.AVLib.Exceptions;
using MediaLibrary.Helpers;

namespace MediaLibrary.AVLib
{
    public class AVLibContext
    {
        private IntPtr formatContext;
        private readonly FileInfo mediaFile;

        [DllImport(AVLibInterop.AVFormatLib)]
        private static extern int avformat_open_input(ref IntPtr formatContext, string url, IntPtr format, IntPtr options);

        [DllImport(AVLibInterop.AVFormatLib)]
        private static extern int avformat_find_stream_info(IntPtr formatContext, IntPtr options);

        [DllImport(AVLibInterop.AVFormatLib)]
        private static extern void avformat_close_input(ref IntPtr formatContext);

        [DllImport(AVLibInterop.AVFormatLib)]
        private static extern long avio_size(IntPtr ioContext);

        [DllImport(AVLibInterop.AVUtilLib)]
        private static extern int av_strerror(int error, [Out] byte[] buffer, UIntPtr size);

        public AVLibContext(string fileName)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");

            this.mediaFile = new FileInfo(fileName);
            IntPtr context = IntPtr.Zero;
            int result = avformat_open_input(ref context, fileName, IntPtr.Zero, IntPtr.Zero);
            if (result < 0)
            {
                throw new AVLibException("Can't open file '" + fileName + "': " + ErrorString(result));
            }

            result = avformat_find_stream_info(context, IntPtr.Zero);
            if (result < 0)
            {
                avformat_close_input(ref context);
                throw new AVLibException("Can't find stream info in '" + fileName + "': " + ErrorString(result));
            }

            this.formatContext = context;
        }

        /// <summary>The native AVFormatContext*.</summary>
        public IntPtr FormatContextPtr
        {
            get { return this.formatContext; }
        }

        public FileInfo MediaFile
        {
            get { return this.mediaFile; }
        }

        public bool HasVideoStream
        {
            get { return this.GetVideoStreamIndex() >= 0; }
        }

        public bool HasAudioStream
        {
            get { return this.GetAudioStreamIndex() >= 0; }
        }

        public int GetVideoStreamIndex()
        {
            return this.FindStream(AVMediaType.AVMEDIA_TYPE_VIDEO);
        }

        public int GetAudioStreamIndex()
        {
            return this.FindStream(AVMediaType.AVMEDIA_TYPE_AUDIO);
        }

        public AVFormatContext GetFormatContext()
        {
            IntPtr ptr = this.CheckOpen();

            // FFmpeg 5.1 AVFormatContext offsets.
            var context = new AVFormatContext();
            context.iformat = Marshal.ReadIntPtr(ptr, 8);
            context.nb_streams = Marshal.ReadInt32(ptr, 44);
            context.streams = new IntPtr[context.nb_streams];
            if (context.nb_streams > 0)
            {
                Marshal.Copy(Marshal.ReadIntPtr(ptr, 48), context.streams, 0, context.nb_streams);
            }

            context.filename = Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(ptr, 56)); // url
            context.start_time = Marshal.ReadInt64(ptr, 64);
            context.duration = Marshal.ReadInt64(ptr, 72);
            context.bit_rate = Marshal.ReadInt64(ptr, 80);
            context.metadata = Marshal.ReadIntPtr(ptr, 176);
            IntPtr pb = Marshal.ReadIntPtr(ptr, 32);
            context.file_size = pb == IntPtr.Zero ? 0 : Math.Max(avio_size(pb), 0);
            return context;
        }

        public AVStream GetVideoStream()
        {
            return this.GetStream(this.GetVideoStreamIndex(), "video");
        }

        public AVCodecContext GetVideoCodecContext()
        {
            return MarshalHelper.PtrToAVCodecContext(this.GetVideoStream().codec);
        }

        public AVCodecContext GetAudioCodecContext()
        {
            return MarshalHelper.PtrToAVCodecContext(this.GetStream(this.GetAudioStreamIndex(), "audio").codec);
        }

        public void Close()
        {
            if (this.formatContext != IntPtr.Zero)
            {
                avformat_close_input(ref this.formatContext);
                this.formatContext = IntPtr.Zero;
            }
        }

        private IntPtr CheckOpen()
        {
            if (this.formatContext == IntPtr.Zero) throw new InvalidOperationException("The media file is closed");
            return this.formatContext;
        }

        private int FindStream(AVMediaType type)
        {
            IntPtr[] streams = this.GetFormatContext().streams;
            for (int i = 0; i < streams.Length; i++)
            {
                IntPtr parameters = MarshalHelper.PtrToAVStream(streams[i]).codec;
                if (parameters != IntPtr.Zero && Marshal.ReadInt32(parameters, 0) == (int)type) // codec_type
                {
                    return i;
                }
            }

            return -1;
        }

        private AVStream GetStream(int index, string kind)
        {
            if (index < 0) throw new AVLibException("The media file has no " + kind + " stream");
            return MarshalHelper.PtrToAVStream(this.GetFormatContext().streams[index]);
        }

        private static string ErrorString(int error)
        {
            var buffer = new byte[256];
            if (av_strerror(error, buffer, (UIntPtr)buffer.Length) < 0)
            {
                return "error " + error;
            }

            int length = Array.IndexOf(buffer, (byte)0);
            return System.Text.Encoding.UTF8.GetString(buffer, 0, length < 0 ? buffer.Length : length);
        }
    }
}
