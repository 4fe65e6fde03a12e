/*
 * The output container formats a profile can select. Some formats are audio-only, for example Mp3,
 * Flac and Wav.
 */
namespace CYDANO.Shared.Data.Gui
{
    public enum FormatId
    {
        Avi,
        Mp4,
        Flv,
        Asf,
        Wmv,
        Mov,
        ThreeGp,
        ThreeGp2,
        Ogv,
        Mpeg,
        Mp3,
        Mp2,
        Flac,
        M4R,
        Wav
    }
}
