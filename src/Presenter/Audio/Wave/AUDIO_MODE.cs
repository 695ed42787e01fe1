/*
 * Selects the audio source mode; the values run 0, 1, 2 in order.
 */
namespace Audio_Wave
{
    public enum AUDIO_MODE
    {
        SOFT_SELFDEF_MICDATA = 0,
        SOFT_MICCHANNEL,
        LISTEN
    }
}
