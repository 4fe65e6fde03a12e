/*
 * Formats media values for display and makes file names usable. The enum converters are plain
 * switches from AVMediaType and PixelFormat members to short names, with "unknown" for anything
 * not listed. SizeToString and BitrateToString scale a number to the largest unit it reaches.
 * AVTimeToString and TimeSpanToString print durations to hundredths of a second, and
 * MakeFileNameSafe filters a title down to a limited set of characters for use as a file name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MediaLibrary.AVLib.Data.AVEnums;

namespace CYDANO.Business.Helpers
{
    public class StringHelper
    {
        /// <summary>
        /// Returned by both enum converters for any value they do not list.
        /// </summary>
        public const string UnknownString = "unknown";
        public const string DoubleSpace = "  ";
        public const string Space = " ";

        /// <summary>
        /// Returned by MakeFileNameSafe when the input is null or empty, or when nothing is left
        /// after filtering.
        /// </summary>
        public const string Untitled = "Untitled";

        /// <summary>
        /// Конвертирует тип аудио-видео потока в строку
        /// </summary>
        /// <param name="mediaType">AVMediaType</param>
        /// <returns>AVMediaType string presentation</returns>
        public static string MediaTypeToString(AVMediaType mediaType)
        {
            switch (mediaType)
            {
                case AVMediaType.AVMEDIA_TYPE_VIDEO:
                    return "Video";

                case AVMediaType.AVMEDIA_TYPE_AUDIO:
                    return "Audio";

                case AVMediaType.AVMEDIA_TYPE_DATA:
                    return "Data";

                case AVMediaType.AVMEDIA_TYPE_SUBTITLE:
                    return "Subtitle";

                case AVMediaType.AVMEDIA_TYPE_ATTACHMENT:
                    return "Attachment";

                default:
                    return UnknownString;
            }
        }

        /// <summary>
        /// Конвертирует формат видео в строку
        /// </summary>
        /// <param name="pixelFormat">PixelFormat</param>
        /// <returns>PixelFormat string presentation</returns>
        public static string PixelFormatToString(PixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case PixelFormat.AV_PIX_FMT_YUV420P:
                    return "yuv420p";

                case PixelFormat.AV_PIX_FMT_YUYV422:
                    return "yuyv422";

                case PixelFormat.AV_PIX_FMT_RGB24:
                    return "rgb24";

                case PixelFormat.AV_PIX_FMT_BGR24:
                    return "bgr24";

                case PixelFormat.AV_PIX_FMT_YUV422P:
                    return "yuv422p";

                case PixelFormat.AV_PIX_FMT_YUV444P:
                    return "yuv444p";

                case PixelFormat.AV_PIX_FMT_YUV410P:
                    return "yuv410p";

                case PixelFormat.AV_PIX_FMT_YUV411P:
                    return "yuv411p";

                case PixelFormat.AV_PIX_FMT_GRAY8:
                    return "gray";

                case PixelFormat.AV_PIX_FMT_MONOWHITE:
                    return "monow";

                case PixelFormat.AV_PIX_FMT_MONOBLACK:
                    return "monob";

                case PixelFormat.AV_PIX_FMT_PAL8:
                    return "pal8";

                case PixelFormat.AV_PIX_FMT_YUVJ420P:
                    return "yuvj420p";

                case PixelFormat.AV_PIX_FMT_YUVJ422P:
                    return "yuvj422p";

                case PixelFormat.AV_PIX_FMT_YUVJ444P:
                    return "yuvj444p";

                case PixelFormat.AV_PIX_FMT_XVMC_MPEG2_MC:
                    return "xvmcmc";

                case PixelFormat.AV_PIX_FMT_XVMC_MPEG2_IDCT:
                    return "xvmcidct";

                case PixelFormat.AV_PIX_FMT_UYVY422:
                    return "uyvy422";

                case PixelFormat.AV_PIX_FMT_UYYVYY411:
                    return "uyyvyy411";

                case PixelFormat.AV_PIX_FMT_BGR8:
                    return "bgr8";

                case PixelFormat.AV_PIX_FMT_BGR4:
                    return "bgr4";

                case PixelFormat.AV_PIX_FMT_BGR4_BYTE:
                    return "bgr4_byte";

                case PixelFormat.AV_PIX_FMT_RGB8:
                    return "rgb8";

                case PixelFormat.AV_PIX_FMT_RGB4:
                    return "rgb4";

                case PixelFormat.AV_PIX_FMT_RGB4_BYTE:
                    return "rgb4_byte";

                case PixelFormat.AV_PIX_FMT_NV12:
                    return "nv12";

                case PixelFormat.AV_PIX_FMT_NV21:
                    return "nv21";

                case PixelFormat.AV_PIX_FMT_ARGB:
                    return "argb";

                case PixelFormat.AV_PIX_FMT_RGBA:
                    return "rgba";

                case PixelFormat.AV_PIX_FMT_ABGR:
                    return "abgr";

                case PixelFormat.AV_PIX_FMT_BGRA:
                    return "bgra";

                case PixelFormat.AV_PIX_FMT_GRAY16BE:
                    return "gray16be";

                case PixelFormat.AV_PIX_FMT_GRAY16LE:
                    return "gray16le";

                case PixelFormat.AV_PIX_FMT_YUV440P:
                    return "yuv440p";

                case PixelFormat.AV_PIX_FMT_YUVJ440P:
                    return "yuvj440p";

                case PixelFormat.AV_PIX_FMT_YUVA420P:
                    return "yuva420p";

                case PixelFormat.AV_PIX_FMT_VDPAU_H264:
                    return "vdpau_h264";

                case PixelFormat.AV_PIX_FMT_VDPAU_MPEG1:
                    return "vdpau_mpeg1";

                case PixelFormat.AV_PIX_FMT_VDPAU_MPEG2:
                    return "vdpau_mpeg2";

                case PixelFormat.AV_PIX_FMT_VDPAU_WMV3:
                    return "vdpau_wmv3";

                case PixelFormat.AV_PIX_FMT_VDPAU_VC1:
                    return "vdpau_vc1";

                case PixelFormat.AV_PIX_FMT_VDPAU_MPEG4:
                    return "vdpau_mpeg4";

                case PixelFormat.AV_PIX_FMT_RGB48BE:
                    return "rgb48be";

                case PixelFormat.AV_PIX_FMT_RGB48LE:
                    return "rgb48le";

                case PixelFormat.AV_PIX_FMT_RGB565BE:
                    return "rgb565be";

                case PixelFormat.AV_PIX_FMT_RGB565LE:
                    return "rgb565le";

                case PixelFormat.AV_PIX_FMT_RGB555BE:
                    return "rgb555be";

                case PixelFormat.AV_PIX_FMT_RGB555LE:
                    return "rgb555le";

                case PixelFormat.AV_PIX_FMT_RGB444BE:
                    return "rgb444be";

                case PixelFormat.AV_PIX_FMT_RGB444LE:
                    return "rgb444le";

                case PixelFormat.AV_PIX_FMT_BGR565BE:
                    return "bgr565be";

                case PixelFormat.AV_PIX_FMT_BGR565LE:
                    return "bgr565le";

                case PixelFormat.AV_PIX_FMT_BGR555BE:
                    return "bgr555be";

                case PixelFormat.AV_PIX_FMT_BGR555LE:
                    return "bgr555le";

                case PixelFormat.AV_PIX_FMT_BGR444BE:
                    return "bgr444be";

                case PixelFormat.AV_PIX_FMT_BGR444LE:
                    return "bgr444le";

                case PixelFormat.AV_PIX_FMT_VAAPI_MOCO:
                    return "vaapi_moco";

                case PixelFormat.AV_PIX_FMT_VAAPI_IDCT:
                    return "vaapi_idct";

                case PixelFormat.AV_PIX_FMT_VAAPI_VLD:
                    return "vaapi_vld";

                case PixelFormat.AV_PIX_FMT_YUV420P16LE:
                    return "yuv420p16le";

                case PixelFormat.AV_PIX_FMT_YUV420P16BE:
                    return "yuv420p16be";

                case PixelFormat.AV_PIX_FMT_YUV422P16LE:
                    return "yuv422p16le";

                case PixelFormat.AV_PIX_FMT_YUV422P16BE:
                    return "yuv422p16be";

                case PixelFormat.AV_PIX_FMT_YUV444P16LE:
                    return "yuv444p16le";

                case PixelFormat.AV_PIX_FMT_YUV444P16BE:
                    return "yuv444p16be";

                case PixelFormat.AV_PIX_FMT_DXVA2_VLD:
                    return "dxva2_vld";

                case PixelFormat.AV_PIX_FMT_GRAY8A:
                    return "y400a";

                default:
                    return UnknownString;
            }
        }

        /// <summary>
        /// Возвращает строковое представление размера файла.
        /// </summary>
        /// <param name="bytes">Размер файла в байтах.</param>
        /// <returns>Строковое представление размера файла.</returns>
        public static string SizeToString(long bytes)
        {
            string[] qualifiers = { "GB", "MB", "KB", "Bytes" };
            // Math.Pow returns a double, so the cast is needed; it gives 1024^3 = 1073741824 as
            // the GB divider.
            long divider = (long)Math.Pow(1024, qualifiers.Length - 1);//GB

            foreach (string qualifier in qualifiers)
            {
                if (bytes >= divider)
                {
                    // The "##.##" format drops trailing zeros and rounds to two decimals, so
                    // exactly 1 MB prints as "1 MB" and 1.234 KB prints as "1.23 KB".
                    return string.Format("{0:##.##} {1}",
                       (decimal)bytes / (decimal)divider, qualifier);
                }


                divider /= 1024;
            }

            return "0 Bytes";
        }

        /// <summary>
        /// Возвращает строковое представление битрейта.
        /// </summary>
        /// <param name="bitrate">Битрейт в bps.</param>
        /// <returns>Строковое представление битрейта.</returns>
        public static string BitrateToString(long bitrate)
        {
            string[] qualifiers = { "GBit/s", "MBit/s", "KBit/s", "Bit/s" };
            long divider = (long)Math.Pow(1000, qualifiers.Length - 1);//GBit

            foreach (string qualifier in qualifiers)
            {
                if (bitrate >= divider)
                {
                    return string.Format("{0:##.##} {1}",
                       (decimal)bitrate / (decimal)divider, qualifier);
                }

                divider /= 1000;
            }

            return "0 KBit/s";
        }

        /// <summary>
        /// Возвращает строковое представление AVTime.
        /// </summary>
        /// <param name="avTime">AVTime.</param>
        /// <returns>Строковое представление AVTime.</returns>
        public static string AVTimeToString(long avTime)
        {
            return TimeSpanToString(new TimeSpan(avTime * 10L));
        }

        /// <summary>
        /// Возвращает строковое представление TimeSpan.
        /// </summary>
        /// <param name="timeSpan">TimeSpan.</param>
        /// <returns>Строковое представление TimeSpan.</returns>
        public static string TimeSpanToString(System.TimeSpan timeSpan)
        {
            // A zero span is printed directly as "00:00:00.00", with the two fraction digits that
            // the general path would not produce for whole seconds.
            if (timeSpan.Ticks == 0)
                return "00:00:00.00";

            string timeString = timeSpan.ToString();

            // The dot is searched for only after the last ':', so the day separator in a string
            // such as "1.02:03:04.5670000" is skipped. The cut keeps two fraction digits, giving
            // "1.02:03:04.56". A span of whole seconds has no dot and is returned unchanged, for
            // example "00:01:05".
            int index = timeString.IndexOf(".", timeString.LastIndexOf(':'));
            int hundredthsLength = index + 3;

            if (index >= 0 && timeString.Length > hundredthsLength)
                return timeString.Substring(0, hundredthsLength);

            return timeString;
        }

        /// <summary>
        /// Возвращает из строки "безопасное" имя файла
        /// </summary>
        /// <param name="fileName">Исходное имя файла</param>
        /// <returns>"Безопасное" имя файла</returns>
        public static string MakeFileNameSafe(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return Untitled;

            List<char> fileNameChars = new List<char>(fileName.ToCharArray());

            // Walks backward so that RemoveAt does not shift the indexes still to be visited.
            // Characters below 32 are control characters such as tab and line feed, so these are
            // removed rather than turned into spaces.
            for (int i = fileNameChars.Count - 1; i >= 0; i--)
            {
                char c = fileNameChars[i];

                if (c < 32)
                {
                    fileNameChars.RemoveAt(i);
                }
            }

            fileName = new string(fileNameChars.ToArray());
            //не букв, цифр, тире и пробелов быть НЕ должно.
            fileName = Regex.Replace(fileName, @"[^a-zA-Zа-яА-я0-9&\-\s_\.]", "");

            //вокруг быть пробелам - тоже не комильфо.
            fileName = fileName.Trim();

            //а два пробела подряд - калякакач.
            if (fileName.IndexOf(DoubleSpace) > -1)
                for (; fileName.IndexOf(DoubleSpace) > -1; fileName = fileName.Replace(DoubleSpace, Space)) ;

            // Names longer than 100 characters are cut to their first 99. This happens before the
            // final trim, so a cut that ends in a space still loses that space.
            if (fileName.Length > 100)
                fileName = fileName.Substring(0, 99);

            fileName = fileName.Trim();

            // Dots are stripped after all other steps, so the name cannot start or end with '.':
            // for example, "..clip." becomes "clip". If only dots were left, the result is
            // Untitled.
            char[] chars = { '.' };
            fileName = fileName.TrimStart(chars);
            fileName = fileName.TrimEnd(chars);

            return !string.IsNullOrEmpty(fileName) ? fileName : Untitled;
        }
    }
}
