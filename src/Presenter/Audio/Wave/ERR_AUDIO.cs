/*
 * Error codes for audio device setup. They number from 0 for success in declaration order, so
 * inserting a member renumbers every code after it.
 */
namespace Audio_Wave
{
    #region 错误码及其说明
    public enum ERR_AUDIO
    {
        ERRCODE_AUDIO_OK = 0,		///初始化成功
        ERRCODE_AUDIO_NOMIC,        ///不存在麦克风
        ERRCODE_AUDIO_NOSPK,        ///必选设备不存在

        ERRCODE_AUDIO_OTHERMIC,		///可选设备不存在

        ERRCODE_AUDIO_MICINIT,		///麦克风初始化出错
        ERRCODE_AUDIO_SPKINIT,		///扬声器初始化出错

        /*降噪函数错误*/
        ERRCODE_AUDIO_NODENOISE,
        /*自定义声道问题*/

        ERRCODE_AUDIO_CANNOTFINDSELFDEFCH,
        /*VC++库问题*/
        ERRCODE_AUDIO_NOVCRUMTIME140,

    }
    #endregion
}
