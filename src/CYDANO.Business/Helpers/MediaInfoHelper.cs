/*
 * Reads media details through an interop layer over a libav-style library and turns them into
 * MediaInfoItem rows or a text dump. DumpPackets opens a file and reads its packets one by one
 * into a single unmanaged AVPacket buffer, writing one line per packet and releasing each packet's
 * data before the next read. GetInfo for a format context adds a heading, the container fields and
 * the container metadata, then one section per stream filled by AppendStreamInfo. InfoToString
 * flattens any such list into text. A second GetInfo builds a short list for a grid row from its
 * URL and service name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MediaLibrary.AVLib;
using MediaLibrary.Helpers;
using AVEnums = MediaLibrary.AVLib.Data.AVEnums;
using CYDANO.Shared.Data.Gui;

using System.Runtime.InteropServices;
using MediaLibrary.AVLib.Data;
using CYDANO.Business.Components.MovieFinder;

namespace CYDANO.Business.Helpers
{
    public class MediaInfoHelper
    {
        /// <summary>
        /// Writes one text line per demuxed packet of sourceFilename to outputFilename, replacing
        /// any existing output file.
        /// </summary>
        public static void DumpPackets(string sourceFilename, string outputFilename)
        {
            var reader = new AVLibContext(sourceFilename);

            // One unmanaged buffer sized for AVPacket is reused for every read and is freed only
            // in the finally block.
            var packet_ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AVPacket)));

            System.IO.StreamWriter oSw = null;
            try
            {
                // The old file is removed first because FileMode.CreateNew throws when the file
                // already exists.
                if (System.IO.File.Exists(outputFilename))
                {
                    System.IO.File.Delete(outputFilename);
                }

                var oFs = new System.IO.FileStream(outputFilename, System.IO.FileMode.CreateNew);
                // The writer wraps the stream, so closing the writer in the finally block also
                // closes the file.
                oSw = new System.IO.StreamWriter(oFs);


                var format_ptr = reader.FormatContextPtr;

                var hasVideo = reader.HasVideoStream;
                var hasAudio = reader.HasAudioStream;

                // Neither index is used unless its matching has* flag is true.
                var videoStreamIndex = hasVideo ? reader.GetVideoStreamIndex() : -1;
                var audioStreamIndex = hasAudio ? reader.GetAudioStreamIndex() : -1;


                // A negative return ends the loop, at end of input and on a read error alike.
                while (AVLibInterop.av_read_frame(format_ptr, packet_ptr) >= 0)
                {
                    // The packet is copied into a managed struct so its fields can be read.
                    var packet = MarshalHelper.PtrToAVPacket(packet_ptr);
                    // Streams that are neither the chosen video nor the chosen audio stream are
                    // labelled by their number, e.g. "2".
                    var type = packet.stream_index.ToString();
                    if (hasVideo && packet.stream_index == videoStreamIndex)
                    {
                        type = "video";
                    }
                    if (hasAudio && packet.stream_index == audioStreamIndex)
                    {
                        type = "audio";
                    }


                    // The type is placeholder {5} but is printed first, e.g. "type=video, dts=...,
                    // pts=...".
                    oSw.WriteLine(string.Format("type={5}, dts={0}, pts={1}, size={2}, duration = {3}, convergence_duration = {4}",
                                                packet.dts,
                                                packet.pts,
                                                packet.size,
                                                packet.duration,
                                                packet.convergence_duration,
                                                type));

                    // Releases the data this packet holds so the same buffer can receive the next
                    // one.
                    AVLibInterop.av_free_packet(packet_ptr);
                }
            }
            finally
            {
                // oSw is still null if deleting or creating the output file failed.
                if (oSw != null)
                {
                    oSw.Close();
                }
                reader.Close();
                Marshal.FreeHGlobal(packet_ptr);
            }

        }

        /// <summary>
        /// Items with a null Val become bare heading lines. All others become "Name: Val", with one
        /// leading tab when HOffset is not zero.
        /// </summary>
        public static string InfoToString(IEnumerable<MediaInfoItem> mediaInfo)
        {
            var resultSb = new StringBuilder();
            foreach (var mediaInfoItem in mediaInfo)
            {
                if (mediaInfoItem.Val == null)
                {
                    resultSb.AppendLine(mediaInfoItem.Name);
                }
                else
                {
                    // Only whether HOffset is zero matters here; a metadata row added with 20
                    // still gets a single tab.
                    resultSb.AppendLine(String.Format("{0}{1}: {2}", mediaInfoItem.HOffset == 0 ? string.Empty : "\t", mediaInfoItem.Name, mediaInfoItem.Val));
                }
            }
            return resultSb.ToString();
        }

        /// <summary>
        /// Rows come out in a fixed order: heading, container fields, optional metadata block, then
        /// each stream's section.
        /// </summary>
        public static IEnumerable<MediaInfoItem> GetInfo(AVFormatContext formatContext)
        {
            var resultList = new List<MediaInfoItem>();
            resultList.Add(new MediaInfoItem("Media file information"));
            resultList.Add(new MediaInfoItem("Filename", formatContext.filename));
            // iformat is a pointer, so the input format struct is marshalled to read its long
            // name.
            var iformat = MarshalHelper.PtrToAVInputFormat(formatContext.iformat);
            resultList.Add(new MediaInfoItem("Format name", iformat.long_name, true));
            resultList.Add(new MediaInfoItem("Number of streams", formatContext.nb_streams));
            resultList.Add(new MediaInfoItem("Start time", StringHelper.AVTimeToString(formatContext.start_time)));
            resultList.Add(new MediaInfoItem("Duration", StringHelper.AVTimeToString(formatContext.duration)));
            resultList.Add(new MediaInfoItem("Size", StringHelper.SizeToString(formatContext.file_size)));
            resultList.Add(new MediaInfoItem("Bitrate", StringHelper.BitrateToString(formatContext.bit_rate)));

            var metadata = new List<AVMetadataTag>();
            var ptr = IntPtr.Zero;
            // Starting from IntPtr.Zero and passing back the last returned tag, the loop collects
            // every tag until the call returns IntPtr.Zero.
            while ((ptr = AVLibInterop.av_metadata_get(formatContext.metadata, "", ptr, 2)) != IntPtr.Zero)
            {
                metadata.Add(MarshalHelper.PtrToAVMetadataTag(ptr));
            }

            // The "Metadata:" heading is added only when at least one tag was found.
            if (metadata.Count > 0)
            {
                resultList.Add(new MediaInfoItem("Metadata:", false));
                foreach (var meta in metadata)
                {
                    resultList.Add(new MediaInfoItem(meta.key, meta.value, 20, false));
                }
            }

            // Headings count streams from 1, while the "Stream index" row shows the library's own
            // index.
            for (var i = 0; i < formatContext.nb_streams; i++)
            {
                resultList.Add(new MediaInfoItem(string.Format("Stream {0} details", i + 1)));
                AppendStreamInfo(resultList, formatContext, i);
            }
            return resultList;
        }

        /// <summary>
        /// Appends the rows for one stream. Codec rows depend on which pointers are set and on the
        /// media type, and timing and metadata rows follow.
        /// </summary>
        private static void AppendStreamInfo(List<MediaInfoItem> resultList, AVFormatContext formatContext, int streamIndex)
        {
            // streams holds pointers, so the entry at streamIndex is marshalled into a managed
            // AVStream.
            var stream = MarshalHelper.PtrToAVStream(formatContext.streams[streamIndex]);
            // aspectRatio is set only by av_reduce in the video branch.
            var aspectRatio = new AVRational();
            aspectRatio.num = 0;
            resultList.Add(new MediaInfoItem("Stream index", stream.index, false));

            // Without a codec context the stream gets only an "unknown" codec type row.
            if (stream.codec != IntPtr.Zero)
            {
                var codecContext = MarshalHelper.PtrToAVCodecContext(stream.codec);
                // A null codec pointer still leaves the codec context readable, so the name falls
                // back to "unknown" and the type and tag rows are still added.
                if (codecContext.codec != IntPtr.Zero)
                {
                    var codec = MarshalHelper.PtrToAVCodec(codecContext.codec);
                    resultList.Add(new MediaInfoItem("Codec name", codec.name));
                    resultList.Add(new MediaInfoItem("Codec long name", codec.long_name));
                }
                else
                {
                    resultList.Add(new MediaInfoItem("Codec name", "unknown"));
                }
                resultList.Add(new MediaInfoItem("Codec type", StringHelper.MediaTypeToString(codecContext.codec_type)));
                resultList.Add(new MediaInfoItem("Codec time base", string.Format("{0}/{1}", codecContext.time_base.num, codecContext.time_base.den)));

                // A 128-byte native buffer receives the tag text. It is read as ANSI and freed
                // straight away.
                var codecTagString = Marshal.AllocHGlobal(128);
                AVLibInterop.av_get_codec_tag_string(codecTagString, 128, codecContext.codec_tag);
                resultList.Add(new MediaInfoItem("Codec tag string", Marshal.PtrToStringAnsi(codecTagString)));
                Marshal.FreeHGlobal(codecTagString);
                // The tag is shown in hex without a prefix, e.g. 255 becomes "FF".
                resultList.Add(new MediaInfoItem("Codec tag", codecContext.codec_tag.ToString("X")));

                // Only video and audio streams get extra rows; other types fall through with none.
                switch (codecContext.codec_type)
                {
                    case AVEnums.AVMediaType.AVMEDIA_TYPE_VIDEO:
                        resultList.Add(new MediaInfoItem("Width", codecContext.width.ToString(), true));
                        resultList.Add(new MediaInfoItem("Height", codecContext.height.ToString(), true));
                        resultList.Add(new MediaInfoItem("Has B-frames", codecContext.has_b_frames == 0 ? "No" : "Yes"));
                        // A zero numerator is treated as an unknown sample aspect ratio, so both
                        // ratio rows are skipped.
                        if (codecContext.sample_aspect_ratio.num != 0)
                        {
                            resultList.Add(new MediaInfoItem("Sample aspect ratio", string.Format("{0}:{1}", codecContext.sample_aspect_ratio.num, codecContext.sample_aspect_ratio.den)));
                            // The display ratio is width*sar.num : height*sar.den, reduced. For
                            // example, 720x576 with SAR 16:15 gives 11520:8640, which reduces to
                            // 4:3.
                            AVLibInterop.av_reduce(ref aspectRatio.num, ref aspectRatio.den,
                                           codecContext.width * codecContext.sample_aspect_ratio.num,
                                           codecContext.height * codecContext.sample_aspect_ratio.den, 1048576);
                            resultList.Add(new MediaInfoItem("Display aspect ratio", string.Format("{0}:{1}", aspectRatio.num, aspectRatio.den), true));
                        }
                        resultList.Add(new MediaInfoItem("Pixel format", StringHelper.PixelFormatToString(codecContext.pix_fmt), true));
                        break;
                    case AVEnums.AVMediaType.AVMEDIA_TYPE_AUDIO:
                        resultList.Add(new MediaInfoItem("Sample rate", string.Format("{0} Hz", codecContext.sample_rate), true));
                        resultList.Add(new MediaInfoItem("Channels", codecContext.channels, true));
                        resultList.Add(new MediaInfoItem("Bits per sample", AVLibInterop.av_get_bits_per_sample(codecContext.codec_id)));
                        break;
                }
            }
            else
            {
                resultList.Add(new MediaInfoItem("Codec type", "unknown"));
            }

            var iformat = MarshalHelper.PtrToAVInputFormat(formatContext.iformat);

            // The Id row is added only when this bit is set in the input format's flags.
            if ((iformat.flags & 8) != 0)
            {
                resultList.Add(new MediaInfoItem("Id", string.Format("0x{0}", stream.id.ToString("X"))));
            }
            resultList.Add(new MediaInfoItem("Real base framerate", string.Format("{0}/{1}", stream.r_frame_rate.num, stream.r_frame_rate.den)));
            resultList.Add(new MediaInfoItem("Average framerate", string.Format("{0}/{1}", stream.avg_frame_rate.num, stream.avg_frame_rate.den)));

            resultList.Add(new MediaInfoItem("Time base", string.Format("{0}/{1}", stream.time_base.num, stream.time_base.den)));
            // Times are rescaled from the stream's own time base to AV_TIME_BASE_Q before
            // formatting. For example, 90000 ticks at 1/90000 become 1000000 microseconds.
            resultList.Add(new MediaInfoItem("Start time", StringHelper.AVTimeToString(AVLibInterop.av_rescale_q(stream.start_time, stream.time_base, AVConstants.AV_TIME_BASE_Q))));
            resultList.Add(new MediaInfoItem("Duration", StringHelper.AVTimeToString(AVLibInterop.av_rescale_q(stream.duration, stream.time_base, AVConstants.AV_TIME_BASE_Q))));
            // A zero frame count is left out rather than shown.
            if (stream.nb_frames != 0)
            {
                resultList.Add(new MediaInfoItem("Number of frames", stream.nb_frames, true));
            }
            // Stream tags are collected with the same walk used for container metadata.
            var metadata = new List<AVMetadataTag>();
            var ptr = IntPtr.Zero;
            while ((ptr = AVLibInterop.av_metadata_get(stream.metadata, "", ptr, 2)) != IntPtr.Zero)
            {
                metadata.Add(MarshalHelper.PtrToAVMetadataTag(ptr));
            }

            if (metadata.Count > 0)
            {
                resultList.Add(new MediaInfoItem("Metadata:", false));
                foreach (var meta in metadata)
                {
                    resultList.Add(new MediaInfoItem(meta.key, meta.value, 20, false));
                }
            }
        }
        /// <summary>
        /// Builds the info list for a grid row from its Url and the service name looked up by
        /// SolutionId, without opening any media.
        /// </summary>
        public static IEnumerable<MediaInfoItem> GetInfo(MainGridViewItem mainGridViewItem)
        {
            return new List<MediaInfoItem>
                        {
                            new MediaInfoItem("Media file information"),
                            new MediaInfoItem("Url", mainGridViewItem.Url),
                            new MediaInfoItem("Service name", MovieFinder.GetSolutionName(mainGridViewItem.SolutionId), true)
                        };
        }
    }
}
