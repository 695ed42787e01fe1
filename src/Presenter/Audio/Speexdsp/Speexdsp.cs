using Presenter;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Audio_Speexdsp
{
    // 降噪(含VAD)与回声消除, 调用speexdsp库的公开接口
    // 数据为16位小端PCM字节流, 按Init给定的每帧采样数分帧处理
    public class Speexdsp
    {
        private const string SpeexdspLib = "speexdsp";

        private const int SPEEX_PREPROCESS_SET_DENOISE = 0;
        private const int SPEEX_PREPROCESS_SET_VAD = 4;
        private const int SPEEX_PREPROCESS_SET_ECHO_STATE = 24;
        private const int SPEEX_ECHO_SET_SAMPLING_RATE = 24;

        private const int EchoTailMilliseconds = 200;   // 回声滤波器长度(毫秒)

        [DllImport(SpeexdspLib, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr speex_preprocess_state_init(int frame_size, int sampling_rate);

        [DllImport(SpeexdspLib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int speex_preprocess_ctl(IntPtr st, int request, ref int value);

        [DllImport(SpeexdspLib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int speex_preprocess_ctl(IntPtr st, int request, IntPtr ptr);

        [DllImport(SpeexdspLib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int speex_preprocess_run(IntPtr st, short[] x);

        [DllImport(SpeexdspLib, CallingConvention = CallingConvention.Cdecl)]
        private static extern void speex_preprocess_state_destroy(IntPtr st);

        [DllImport(SpeexdspLib, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr speex_echo_state_init(int frame_size, int filter_length);

        [DllImport(SpeexdspLib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int speex_echo_ctl(IntPtr st, int request, ref int value);

        [DllImport(SpeexdspLib, CallingConvention = CallingConvention.Cdecl)]
        private static extern void speex_echo_cancellation(IntPtr st, short[] rec, short[] play, short[] output);

        [DllImport(SpeexdspLib, CallingConvention = CallingConvention.Cdecl)]
        private static extern void speex_echo_state_destroy(IntPtr st);

        private readonly object m_Lock = new object();    // 采集线程处理与UI线程销毁互斥
        private IntPtr preprocessState = IntPtr.Zero;
        private IntPtr echoState = IntPtr.Zero;
        private int frameSize;
        private short[] frame;
        private short[] echoFrame;
        private short[] outFrame;

        public ERR_Speexdsp Speexdsp_Init(int sampleRate, int samplesPerFrame)
        {
            lock (m_Lock)
            {
                try
                {
                    frameSize = samplesPerFrame;
                    frame = new short[frameSize];
                    echoFrame = new short[frameSize];
                    outFrame = new short[frameSize];

                    preprocessState = speex_preprocess_state_init(frameSize, sampleRate);
                    echoState = speex_echo_state_init(frameSize, sampleRate * EchoTailMilliseconds / 1000);
                    if (preprocessState == IntPtr.Zero || echoState == IntPtr.Zero)
                    {
                        Trace.WriteLine("speexdsp state init failed");
                        DestroyStates();
                        return ERR_Speexdsp.ERRCODE_SPEEXDSP_ERRDENOISEFILE;
                    }

                    int denoise = 1;
                    speex_preprocess_ctl(preprocessState, SPEEX_PREPROCESS_SET_DENOISE, ref denoise);
                    // 静音检测按设置开启; 关闭时每帧都判为语音
                    int vad = LocalConfig.GetMicVADEnabled() ? 1 : 0;
                    speex_preprocess_ctl(preprocessState, SPEEX_PREPROCESS_SET_VAD, ref vad);
                    int rate = sampleRate;
                    speex_echo_ctl(echoState, SPEEX_ECHO_SET_SAMPLING_RATE, ref rate);
                    // 降噪时一并抑制残余回声
                    speex_preprocess_ctl(preprocessState, SPEEX_PREPROCESS_SET_ECHO_STATE, echoState);
                    return ERR_Speexdsp.ERRCODE_SPEEXDSP_OK;
                }
                catch (DllNotFoundException e)
                {
                    Trace.WriteLine("speexdsp not found: " + e.Message);
                    return ERR_Speexdsp.ERRCODE_SPEEXDSP_NODENOISEDLL;
                }
                catch (EntryPointNotFoundException e)
                {
                    Trace.WriteLine("speexdsp function missing: " + e.Message);
                    return ERR_Speexdsp.ERRCODE_SPEEXDSP_NOVCRUMTIME140;
                }
                catch (BadImageFormatException e)
                {
                    Trace.WriteLine("speexdsp bad image: " + e.Message);
                    return ERR_Speexdsp.ERRCODE_SPEEXDSP_ERRDENOISEFILE;
                }
            }
        }

        // 原地降噪, 返回1表示含语音(未开VAD时恒为1), 0表示静音
        public int Speexdsp_DenoiseAFrame(byte[] pcm16)
        {
            lock (m_Lock)
            {
                if (preprocessState == IntPtr.Zero)
                {
                    return 0;
                }

                int voice = 0;
                int samples = pcm16.Length / 2;
                for (int pos = 0; pos < samples; pos += frameSize)
                {
                    int count = Math.Min(frameSize, samples - pos);
                    Buffer.BlockCopy(pcm16, pos * 2, frame, 0, count * 2);
                    if (count < frameSize)
                    {
                        Array.Clear(frame, count, frameSize - count);
                    }
                    if (speex_preprocess_run(preprocessState, frame) == 1)
                    {
                        voice = 1;
                    }
                    Buffer.BlockCopy(frame, 0, pcm16, pos * 2, count * 2);
                }
                return voice;
            }
        }

        // 回声消除: mic为采集数据, echoRef为播放过的数据(开头为最早的, 即按AEC时延推迟后的参考), 结果写入output(按output长度处理)
        public void Speexdsp_AEC_Frame(byte[] mic, byte[] echoRef, byte[] output)
        {
            lock (m_Lock)
            {
                if (echoState == IntPtr.Zero)
                {
                    Array.Copy(mic, output, Math.Min(mic.Length, output.Length));
                    return;
                }

                int samples = Math.Min(mic.Length, output.Length) / 2;
                int refSamples = echoRef.Length / 2;
                for (int pos = 0; pos < samples; pos += frameSize)
                {
                    int count = Math.Min(frameSize, samples - pos);
                    int refCount = Math.Max(0, Math.Min(count, refSamples - pos));
                    Buffer.BlockCopy(mic, pos * 2, frame, 0, count * 2);
                    Array.Clear(frame, count, frameSize - count);
                    Buffer.BlockCopy(echoRef, pos * 2, echoFrame, 0, refCount * 2);
                    Array.Clear(echoFrame, refCount, frameSize - refCount);
                    speex_echo_cancellation(echoState, frame, echoFrame, outFrame);
                    Buffer.BlockCopy(outFrame, 0, output, pos * 2, count * 2);
                }
            }
        }

        public void Speexdsp_Destroy()
        {
            lock (m_Lock)
            {
                DestroyStates();
            }
        }

        private void DestroyStates()
        {
            if (preprocessState != IntPtr.Zero)
            {
                speex_preprocess_state_destroy(preprocessState);
                preprocessState = IntPtr.Zero;
            }
            if (echoState != IntPtr.Zero)
            {
                speex_echo_state_destroy(echoState);
                echoState = IntPtr.Zero;
            }
        }
    }
}
