/*
 * The audio codecs a profile can select. The first three entries stand for "no audio stream",
 * "same as source" and "stream copy".
 */
namespace CYDANO.Shared.Data.Gui
{
    public enum AudioCodecId
    {
        NoAudioStream,
        SameAsSource,
        StreamCopy,
        Mp3,
        Aac,
        Ac3,
        Wmav1,
        Wmav2,
        Mp2,
        Wav16Bit,
        Wav16Bit48,
        Wav32Bit,
        WavU8Bit,
        Flac,
        Vorbis,
        AmrNb
    }
}
