/*
 * Result codes for loading and using the speexdsp denoising library; zero is success and the rest
 * count up in order.
 */
namespace Audio_Speexdsp
{
    #region 错误码及其说明
    public enum ERR_Speexdsp
    {
        ERRCODE_SPEEXDSP_OK = 0,		///初始化成功
        ERRCODE_SPEEXDSP_NODENOISEDLL,	///未找到speexdsp.dll
        /*dll已找到,但缺少调用的外部函数*/
        ERRCODE_SPEEXDSP_NOVCRUMTIME140,
        /*降噪函数错误*/
        ERRCODE_SPEEXDSP_ERRDENOISEFILE, //未定义错误
    }
    #endregion
}
