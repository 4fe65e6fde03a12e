// Stand-in for the MediaLibrary FFmpeg binding: FFmpeg enums (values of FFmpeg 5.1).
namespace MediaLibrary.AVLib.Data.AVEnums
{
    public enum AVMediaType
    {
        AVMEDIA_TYPE_VIDEO = 0,
        AVMEDIA_TYPE_AUDIO,
        AVMEDIA_TYPE_DATA,
        AVMEDIA_TYPE_SUBTITLE,
        AVMEDIA_TYPE_ATTACHMENT
    }

    /// <summary>
    /// Values are those of FFmpeg 5.1 (libavutil/pixfmt.h). Formats FFmpeg 5.1 no longer has
    /// get distinct values below -1 that collide with no real format.
    /// </summary>
    public enum PixelFormat
    {
        AV_PIX_FMT_NONE = -1,
        AV_PIX_FMT_YUV420P = 0,
        AV_PIX_FMT_YUYV422 = 1,
        AV_PIX_FMT_RGB24 = 2,
        AV_PIX_FMT_BGR24 = 3,
        AV_PIX_FMT_YUV422P = 4,
        AV_PIX_FMT_YUV444P = 5,
        AV_PIX_FMT_YUV410P = 6,
        AV_PIX_FMT_YUV411P = 7,
        AV_PIX_FMT_GRAY8 = 8,
        AV_PIX_FMT_MONOWHITE = 9,
        AV_PIX_FMT_MONOBLACK = 10,
        AV_PIX_FMT_PAL8 = 11,
        AV_PIX_FMT_YUVJ420P = 12,
        AV_PIX_FMT_YUVJ422P = 13,
        AV_PIX_FMT_YUVJ444P = 14,
        AV_PIX_FMT_UYVY422 = 15,
        AV_PIX_FMT_UYYVYY411 = 16,
        AV_PIX_FMT_BGR8 = 17,
        AV_PIX_FMT_BGR4 = 18,
        AV_PIX_FMT_BGR4_BYTE = 19,
        AV_PIX_FMT_RGB8 = 20,
        AV_PIX_FMT_RGB4 = 21,
        AV_PIX_FMT_RGB4_BYTE = 22,
        AV_PIX_FMT_NV12 = 23,
        AV_PIX_FMT_NV21 = 24,
        AV_PIX_FMT_ARGB = 25,
        AV_PIX_FMT_RGBA = 26,
        AV_PIX_FMT_ABGR = 27,
        AV_PIX_FMT_BGRA = 28,
        AV_PIX_FMT_GRAY16BE = 29,
        AV_PIX_FMT_GRAY16LE = 30,
        AV_PIX_FMT_YUV440P = 31,
        AV_PIX_FMT_YUVJ440P = 32,
        AV_PIX_FMT_YUVA420P = 33,
        AV_PIX_FMT_RGB48BE = 34,
        AV_PIX_FMT_RGB48LE = 35,
        AV_PIX_FMT_RGB565BE = 36,
        AV_PIX_FMT_RGB565LE = 37,
        AV_PIX_FMT_RGB555BE = 38,
        AV_PIX_FMT_RGB555LE = 39,
        AV_PIX_FMT_BGR565BE = 40,
        AV_PIX_FMT_BGR565LE = 41,
        AV_PIX_FMT_BGR555BE = 42,
        AV_PIX_FMT_BGR555LE = 43,
        AV_PIX_FMT_YUV420P16LE = 45,
        AV_PIX_FMT_YUV420P16BE = 46,
        AV_PIX_FMT_YUV422P16LE = 47,
        AV_PIX_FMT_YUV422P16BE = 48,
        AV_PIX_FMT_YUV444P16LE = 49,
        AV_PIX_FMT_YUV444P16BE = 50,
        AV_PIX_FMT_DXVA2_VLD = 51,
        AV_PIX_FMT_RGB444LE = 52,
        AV_PIX_FMT_RGB444BE = 53,
        AV_PIX_FMT_BGR444LE = 54,
        AV_PIX_FMT_BGR444BE = 55,
        AV_PIX_FMT_GRAY8A = 56, // AV_PIX_FMT_YA8 in FFmpeg 5.1

        // Gone in FFmpeg 5.1.
        AV_PIX_FMT_XVMC_MPEG2_MC = -2,
        AV_PIX_FMT_XVMC_MPEG2_IDCT = -3,
        AV_PIX_FMT_VDPAU_H264 = -4,
        AV_PIX_FMT_VDPAU_MPEG1 = -5,
        AV_PIX_FMT_VDPAU_MPEG2 = -6,
        AV_PIX_FMT_VDPAU_WMV3 = -7,
        AV_PIX_FMT_VDPAU_VC1 = -8,
        AV_PIX_FMT_VDPAU_MPEG4 = -9,
        AV_PIX_FMT_VAAPI_MOCO = -10,
        AV_PIX_FMT_VAAPI_IDCT = -11,
        AV_PIX_FMT_VAAPI_VLD = -12
    }
}
