using NAudio.CoreAudioApi;

namespace NAudio.Wave
{
    // 扬声器输出: NAudio的WasapiOut, 提供NAudioRecorder使用的构造函数
    public class MyWasapiOut : WasapiOut
    {
        public MyWasapiOut(MMDevice device, AudioClientShareMode shareMode, bool useEventSync, int latency)
            : base(device, shareMode, useEventSync, latency)
        {
        }
    }
}
