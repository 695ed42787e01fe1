using Audio_Speexdsp;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Presenter;
using Presenter.Audio.ADPCM;
using Presenter.Windows;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Trace = System.Diagnostics.Trace;

namespace Audio_Wave
{
    class NAudioRecorder
    {
        //-----------------------音量输入处理-----------------//
        private const int NumbersOfBuffers = 10;
        //录制和输出
        private NAudio.CoreAudioApi.WasapiCapture capture;     //声卡输入
        private NAudio.Wave.WasapiOut outputDevice;          //声卡输出
        private BufferedWaveProvider bufferedWaveProvider;

        private int SampleRateK = 16;
        private int msDataPerFrame = 3;
        private int SampleRate = 16000;                        //采样频率
        private int BufferMilliseconds = 20;
        private int SamplesPerFrame = 320;

        private int SPK_DisiredLatency = 100;

        private string MicName = "PresenterMic";

        //--------------麦克风降噪相关-------------------------//
        private bool speexdspisload = false;
        private Speexdsp speexdsp = null;

        //----------------回声消除----------------------//
        private bool AEC_Enable;
        private int AEC_prolong_Time = 10;

        //----------------声音同步----------------------//
        private static UsbDevice HidDev_AudioCh;
        private static ADPCM adpcm;
        private bool isDenoise;
        private int AudioInputFrames;
        private int sendAudioSyncFrameTimes = 0;
        private bool isAudio_Sync_Enable;
        private DispatcherTimer TimeoutTimer;

        private int audio_mode;

        //软件姿态下的音频输入缓存队列
        private int SoftMode_Input_Bufferout_len = 0;
        private byte[] SoftMode_AudioInput_Bufferout;
        private const int SoftMode_BufferMilliseconds = 3;

        private byte[] play_buf = null;
        //---------------创建一个WaveIn用于录制扬声器音频-------------//
        private NAudio.Wave.WasapiLoopbackCapture loop_capture;

        private object m_Mutex = new object();

        /// <summary>开始采集Mic</summary>
        public bool isStart
        {
            get;set;
        }

        /// <summary>音频的状态值</summary>
        public ERR_AUDIO ErrAudio
        {
            get;set;
        }
        
        //检查是否有MIC
        public  bool HaveMic()
        {
            ErrAudio = ERR_AUDIO.ERRCODE_AUDIO_OK;
            if (StaticMethods.GetMicrophoneDevice(MicName) == null)
            {
                ErrAudio = ERR_AUDIO.ERRCODE_AUDIO_NOMIC;
                return false;
            }
            return true;
        }

        // 检查是否有扬声器
        public  bool HaveSpk()
        {
            if (NAudio.Wave.WaveOut.DeviceCount == 0)
            {
                ErrAudio = ERR_AUDIO.ERRCODE_AUDIO_NOSPK;
                return false;
            }
            return true;
        }

        //开启mic叠加功能
        public bool Start(uint param)
        {
            //判断是否关闭
            if (isStart == true)
            {
                Stop();
                isStart = false;
            }

            lock (m_Mutex)
            {
                ErrAudio = ERR_AUDIO.ERRCODE_AUDIO_OK;
                sendAudioSyncFrameTimes = 0;
                SampleRateK = (int)(param >> 8) & 0xff;
                msDataPerFrame = (int)param & 0xff;
                SampleRate = SampleRateK * 1000;
                SamplesPerFrame = SampleRate * 50 / 1000;

                isDenoise = LocalConfig.GetMicDenoiseEnabled();
                speexdspisload = false;
                
                isAudio_Sync_Enable = LocalConfig.GetMicSyncEnabled();

                adpcm = new ADPCM();
                BufferMilliseconds = (int)LocalConfig.GetRecordLatency();
                if ( (BufferMilliseconds <0 )||(BufferMilliseconds >100) )
                {
                    BufferMilliseconds = NAudioRecorder.NumbersOfBuffers;
                }

                audio_mode = (int)LocalConfig.GetAudioMode();
                if (audio_mode == (int)AUDIO_MODE.SOFT_SELFDEF_MICDATA)
                {
                    SamplesPerFrame = SampleRateK * msDataPerFrame * SoftMode_BufferMilliseconds;
                    AudioInputFrames = 0;
                    SoftMode_Input_Bufferout_len = 0;
                    SoftMode_AudioInput_Bufferout = new byte[2 * SamplesPerFrame];
                }
                else
                {
                    SamplesPerFrame = SampleRate * BufferMilliseconds / 1000;
                }

                VolumeEnlargeVal = LocalConfig.GetVoiceEnlargeVal() / 100.0;

                try
                {
                    if ((audio_mode != (int)AUDIO_MODE.SOFT_SELFDEF_MICDATA) && (capture == null))
                    {
                        try
                        {
                            capture = new NAudio.CoreAudioApi.WasapiCapture(StaticMethods.GetMicrophoneDevice(MicName), true, BufferMilliseconds);
                            if (capture != null)
                            {
                                capture.DataAvailable += new EventHandler<NAudio.Wave.WaveInEventArgs>(waveSource_DataAvailable);
                                capture.RecordingStopped += new EventHandler<NAudio.Wave.StoppedEventArgs>(waveSource_RecordingStopped);
                                capture.WaveFormat = new NAudio.Wave.WaveFormat(SampleRate, 16, 1);
                                capture.ShareMode = NAudio.CoreAudioApi.AudioClientShareMode.Shared;
                            }
                            else
                            {
                                ErrAudio = ERR_AUDIO.ERRCODE_AUDIO_NOMIC;
                                TransparentWindow.Show(MODE_TRANSWIN.MODE_TRANSWIN_STR, "MsgAudio_MicNotExist");
                                Console.WriteLine("mic is not exist");
                                return false;
                            }
                        }
                        catch (Exception ce)
                        {
                            Trace.WriteLine(ce.Message);
                            Trace.WriteLine(string.Format("SampleRate : {0}", SampleRate));
                            TransparentWindow.Show(MODE_TRANSWIN.MODE_TRANSWIN_STR, "MsgAudio_MicNotExist", 4);
                            isStart = false;
                            return false;
                        }
                    }
                    if (Speaker_Init())
                    {
                        Trace.WriteLine("speak init success.");
                        StaticMethods.SetSpeakerMute(LocalConfig.GetSelectedSpkName(), true);
                        Speaker_Start();

                        //写在Speaker_Start前面报错init not successed,写到后面会导致mic准备状态值提示过早，实际上还未准备好，暂时没找到处理方式。
                        if ((audio_mode != (int)AUDIO_MODE.SOFT_SELFDEF_MICDATA) && (capture != null))
                        {
                            try
                            {
                                capture.StartRecording();
                                Trace.WriteLine("start record.");
                            }
                            catch (Exception e)
                            {
                                capture.StopRecording();
                                outputDevice.Stop();
                                this.Stop();
                                StaticMethods.SetSpeakerMute(LocalConfig.GetSelectedSpkName(), false);
                                MessageBox.Show("start record error:"+e.Message);
                                return false;
                            }
                        }

                        if ((isDenoise)&&(speexdsp==null))
                        {
                            speexdsp = new Speexdsp();
                            if (speexdsp != null)
                            {
                                Trace.WriteLine("denoise init.");
                                //判断降噪是否正常加载
                                try
                                {
                                      ERR_Speexdsp ret =  speexdsp.Speexdsp_Init(SampleRate, SamplesPerFrame);
                                     if (ret == ERR_Speexdsp.ERRCODE_SPEEXDSP_OK)
                                     {
                                        speexdspisload = true;
                                     }
                                     else if (ret == ERR_Speexdsp.ERRCODE_SPEEXDSP_NOVCRUMTIME140)
                                     {
                                        Trace.WriteLine("load denoise2.dll fail.");
                                        ErrAudio = ERR_AUDIO.ERRCODE_AUDIO_NOVCRUMTIME140;
                                        speexdsp.Speexdsp_Destroy();
                                        speexdsp = null;
                                        speexdspisload = false;
                                     }
                                     else
                                     {
                                        Trace.WriteLine("denoise init failed.");
                                        ErrAudio = ERR_AUDIO.ERRCODE_AUDIO_NODENOISE;
                                        speexdsp.Speexdsp_Destroy();
                                        speexdsp = null;
                                        speexdspisload = false;
                                     }
                                }
                                catch (Exception de)
                                {
                                    Trace.WriteLine(de.Message);
                                    speexdsp.Speexdsp_Destroy();
                                    speexdsp = null;
                                    this.Stop();
                                    StaticMethods.SetSpeakerMute(LocalConfig.GetSelectedSpkName(), false);
                                    MessageBox.Show( StaticMethods.GetResource("LoadDenoiseDllFail") );
                                    isStart = false;
                                    return false;
                                }
                            }
                        }

                        //初始化AUDIO通道
                        if ( (audio_mode == (int)AUDIO_MODE.SOFT_SELFDEF_MICDATA)&&(UsbHid_AudioInit() == false) )
                        {
                            ErrAudio = ERR_AUDIO.ERRCODE_AUDIO_CANNOTFINDSELFDEFCH;
                        }
                    }
                    else
                    {
                        ErrAudio = ERR_AUDIO.ERRCODE_AUDIO_SPKINIT;

                        //删除可能创建的句柄
                        if (speexdspisload == true)
                        {
                            speexdsp.Speexdsp_Destroy();
                            speexdsp = null;
                            speexdspisload = false;
                        }
                        if (capture!=null)
                        {
                            capture.StopRecording();
                            capture.Dispose();
                            capture = null;
                        }
                        if (loop_capture!=null)
                        {
                            loop_capture.StopRecording();
                            loop_capture.Dispose();
                            loop_capture = null;
                        }
                        if (outputDevice != null)
                        {
                            outputDevice.Stop();
                            outputDevice.Dispose();
                            outputDevice = null;
                        }
                    }
                       
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.Message);
                    MessageBox.Show("audio start error:" + e.Message);
                    isStart = false;
                    return false;
                }

                isStart = false;

                switch (ErrAudio)
                {
                    case ERR_AUDIO.ERRCODE_AUDIO_OTHERMIC:
                        TransparentWindow.Show(MODE_TRANSWIN.MODE_TRANSWIN_STR, "MsgAudio_NotOurMic", 3);
                        Console.WriteLine("other(computer) mic is opened");
                        break;
                    case ERR_AUDIO.ERRCODE_AUDIO_NOSPK:
                        TransparentWindow.Show(MODE_TRANSWIN.MODE_TRANSWIN_STR, "MsgAudio_SpkNotExist", 3);
                        Console.WriteLine("Speaker is not exist");
                        break;
                    case ERR_AUDIO.ERRCODE_AUDIO_NOMIC:
                        TransparentWindow.Show(MODE_TRANSWIN.MODE_TRANSWIN_STR, "MsgAudio_MicNotExist", 3);
                        Console.WriteLine("mic is not exist");
                        break;
                    case ERR_AUDIO.ERRCODE_AUDIO_MICINIT:
                        TransparentWindow.Show(MODE_TRANSWIN.MODE_TRANSWIN_STR, "MsgAudio_MicInit", 3);
                        Console.WriteLine("mic init error");
                        break;
                    case ERR_AUDIO.ERRCODE_AUDIO_SPKINIT:
                        TransparentWindow.Show(MODE_TRANSWIN.MODE_TRANSWIN_STR, "MsgAudio_SpkInit", 3);
                        Console.WriteLine("speaker init error");
                        break;
                    case ERR_AUDIO.ERRCODE_AUDIO_NODENOISE:
                        TransparentWindow.Show(MODE_TRANSWIN.MODE_TRANSWIN_STR, "MsgAudio_NoDenoise", 3);
                        Console.WriteLine("load denoise.dll error");
                        isStart = true;         // 无降噪时照常转发
                        TimeoutTimer = new DispatcherTimer();
                        TimeoutTimer.Tick += TimeoutHandler;
                        TimeoutTimer.Interval = new TimeSpan(0, 0, 0, 0, 900);
                        TimeoutTimer.Start();
                        break;
                    case ERR_AUDIO.ERRCODE_AUDIO_NOVCRUMTIME140:
                        {
                            this.Stop();
                            StaticMethods.SetSpeakerMute(LocalConfig.GetSelectedSpkName(), false);
                            MessageBoxResult msz = MessageBox.Show(StaticMethods.GetResource("MsgCannotFoundVcRumtime140"), StaticMethods.GetResource("UpdaterError"), MessageBoxButton.OKCancel);
                            if (msz == MessageBoxResult.OK)
                            {
                                string path;

                                if (StaticMethods.Distinguish64or32System() == "64")
                                {
                                    path = "https://download.visualstudio.microsoft.com/download/pr/10912041/cee5d6bca2ddbcd039da727bf4acb48a/vcredist_x64.exe";
                                }
                                else
                                {
                                    path = "https://download.visualstudio.microsoft.com/download/pr/10912113/5da66ddebb0ad32ebd4b922fd82e8e25/vcredist_x86.exe";
                                }
                                string topath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "\\vc_redist.exe";

                                using (System.Net.WebClient myWebClient = new System.Net.WebClient())
                                {
                                    myWebClient.DownloadFile(path, topath);
                                }

                                System.Diagnostics.Process process = new System.Diagnostics.Process();
                                process.StartInfo.UseShellExecute = false;
                                process.StartInfo.FileName = topath;
                                process.StartInfo.Arguments = null;
                                process.Start();
                            }
                        }
                        break;
                    case ERR_AUDIO.ERRCODE_AUDIO_CANNOTFINDSELFDEFCH:
                        this.Stop();
                        StaticMethods.SetSpeakerMute(LocalConfig.GetSelectedSpkName(), false);
                        TransparentWindow.Show(MODE_TRANSWIN.MODE_TRANSWIN_STR, "MsgAudio_ERRRECV", 3);
                        Console.WriteLine("can not found the selfdef channel, unmatched reciver.");
                        break;
                    default:
                        isStart = true;
                        TimeoutTimer = new DispatcherTimer();
                        TimeoutTimer.Tick += TimeoutHandler;
                        TimeoutTimer.Interval = new TimeSpan(0, 0, 0, 0, 900);
                        TimeoutTimer.Start();
                        TransparentWindow.Show(MODE_TRANSWIN.MODE_TRANSWIN_PIC, "spkon.png");
                        Trace.WriteLine("mic is opened");
                        break;
                }
            }

            AEC_Enable = LocalConfig.GetMicAECEnabled();
            AEC_prolong_Time = (int)LocalConfig.GetAECDelayTime();
         
            return isStart;
        }

        private void TimeoutHandler(object sender, EventArgs e)
        {
            TimeoutTimer.Stop();
            StaticMethods.SetSpeakerMute(LocalConfig.GetSelectedSpkName(), false);
        }

        //重新初始化扬声器，在程序运行过程中，有可能切换扬声器，需要针对切换后的扬声器作出处理
        public  void Reinit_Speaker()
        {
            lock (m_Mutex)
            {
                // 仅在转发进行中重开输出; 未开启时下次Start会按新设置初始化
                if (!isStart)
                {
                    return;
                }

                if (outputDevice != null)
                {
                    outputDevice.Stop();
                    outputDevice.Dispose();
                    outputDevice = null;
                }

                if (Speaker_Init())
                {
                    Speaker_Start();
                    Trace.WriteLine("speaker reinit success.");
                }
            }
        }

        //初始化扬声器
        public bool Speaker_Init()
        {
            bool ret = false;
            //检测是否存在扬声器设备

            try
            {
                MMDevice speakerDevice = StaticMethods.GetSpeakerDevice(LocalConfig.GetSelectedSpkName());

                if (speakerDevice==null)
                {
                    //说明当前选择的扬声器变了
                    speakerDevice = StaticMethods.GetDefaultSpeakerDevice();
                    //刷新SPK列表
                    UsbHid.NotifyMessage(HidMessage.REFRESH_SPEAKER, 0, 0);
                    if (outputDevice != null)
                    {
                        outputDevice.Stop();
                        outputDevice.Dispose();
                        outputDevice = null;
                    }
                }

                if (outputDevice == null)
                {
                    bufferedWaveProvider = new BufferedWaveProvider(new NAudio.Wave.WaveFormat(SampleRate, 16, 1));
                    

                    SPK_DisiredLatency = (int)LocalConfig.GetPlayLatency();
                    if ((SPK_DisiredLatency < 0) || (SPK_DisiredLatency > 100))
                    {
                        SPK_DisiredLatency = 20;
                    }
                    outputDevice = new WasapiOut(speakerDevice, NAudio.CoreAudioApi.AudioClientShareMode.Shared,true, SPK_DisiredLatency);
                    bufferedWaveProvider.DiscardOnBufferOverflow = true;

                    outputDevice.Init(bufferedWaveProvider);
                }
                ret = true;
            }
            catch(Exception e)
            {
                Trace.WriteLine("speaker init error: " + e.Message);
                TransparentWindow.Show(MODE_TRANSWIN.MODE_TRANSWIN_STR, "MsgAudio_SpkNotExist", 3);
            }

            return ret;
        }

        public void Speaker_Start()
        {
            outputDevice.Play();
            outputDevice.Stop();
            outputDevice.Play();
        }



        //停止录制
        public void Stop()
        {

            lock (m_Mutex)
            {
                isStart = false;

                if (HidDev_AudioCh != null)
                {
                    HidDev_AudioCh.Dispose();
                    HidDev_AudioCh = null;
                }

                if (speexdspisload == true)
                {
                    speexdsp.Speexdsp_Destroy();
                    speexdsp = null;
                    speexdspisload = false;
                }

                if (outputDevice != null)
                {
                    outputDevice.Stop();
                    outputDevice.Dispose();
                    outputDevice = null;
                }

                if (capture != null)
                {
                    capture.DataAvailable -= new EventHandler<NAudio.Wave.WaveInEventArgs>(waveSource_DataAvailable);
                    capture.RecordingStopped -= new EventHandler<NAudio.Wave.StoppedEventArgs>(waveSource_RecordingStopped);

                    capture.StopRecording();
                    //这个应该有异常，因为可能MIC本身被青空了，会崩溃，不如直接记录下IsRecording的状态值，判断处理，目前先暂时简单点的方式，这里保存下错误状态
                    try
                    {
                        capture.Dispose();
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("capture.Dispose error:"+e.Message);
                    }
                    finally
                    {
                        capture = null;
                    }
                }

                if (loop_capture != null)
                {
                    loop_capture.StopRecording();
                    loop_capture.Dispose();
                    loop_capture = null;
                }

                play_buf = null;

                if (TimeoutTimer != null)
                {
                    // 开启后尚未取消静音: 现在取消
                    if (TimeoutTimer.IsEnabled)
                    {
                        StaticMethods.SetSpeakerMute(LocalConfig.GetSelectedSpkName(), false);
                    }
                    TimeoutTimer.Stop();
                    TimeoutTimer = null;
                }

                TransparentWindow.Show(MODE_TRANSWIN.MODE_TRANSWIN_PIC, "spkoff.png");

            }

        }

        //这是声卡麦克数据输入处理函数，AEC就在这个地方处理
        private void waveSource_DataAvailable(object sender, NAudio.Wave.WaveInEventArgs e)
        {
            if (e.BytesRecorded == 0)
            {
                return;
            }
            byte[] decPacket = new byte[e.BytesRecorded];
            Presenter.UsbHid.ResetNoInputCount();
            if (audio_mode != (int)AUDIO_MODE.LISTEN)
            {
                try
                {
                    if (e.BytesRecorded > 0)
                    {
                        //录制到的数据进行放大、缩小的处理
                        Mic_EnlargeVolume(e.Buffer, e.BytesRecorded);
                        if (AEC_Enable == true)
                        {
                            //20(回声消除时延)*2(640byte)
                            if (play_buf == null)
                            {
                                play_buf = new byte[(2 * SamplesPerFrame) * AEC_prolong_Time];
                            }
                            if ((isDenoise == true) && (speexdspisload == true) && (speexdsp != null))
                            {
                                speexdsp.Speexdsp_AEC_Frame(e.Buffer, play_buf, decPacket);
                                if (speexdsp.Speexdsp_DenoiseAFrame(decPacket) == 1)
                                {
                                    bufferedWaveProvider.AddSamples(decPacket, 0, e.BytesRecorded);  //把录制到的声音，送到播放设备中，从系统扬声器播放

                                }
                            }
                            else
                            {
                                Array.Copy(e.Buffer, 0, decPacket, 0, e.BytesRecorded);
                                bufferedWaveProvider.AddSamples(decPacket, 0, e.BytesRecorded);  //把录制到的声音，送到播放设备中，从系统扬声器播放
                            }

                            try
                            {
                                GetSpeaker_Data(decPacket, e.BytesRecorded);
                            }
                            catch (Exception de)
                            {
                                Trace.WriteLine(de.Message);
                            }
                        }
                        else
                        {
                            if ((isDenoise == true) && (speexdspisload == true) && (speexdsp != null))
                            {
                                speexdsp.Speexdsp_DenoiseAFrame(e.Buffer);                        
                            }
                            bufferedWaveProvider.AddSamples(e.Buffer, 0, e.BytesRecorded);  //把录制到的声音，送到播放设备中，从系统扬声器播放
                        }

                        AudioSync();
                    }
                }
                catch (Exception de)
                {
                    Trace.WriteLine("waveSource_DataAvailable" + de.Message);
                }
            }
        }

        // 录音结束的处理，可以进行录音数据格式转换和调用保存函数
        private void waveSource_RecordingStopped(object sender, NAudio.Wave.StoppedEventArgs e)
        {
            Stop();

            isStart = false;
        }

        private void AudioSync()
        {
            if (isAudio_Sync_Enable == true)
            {
                if (bufferedWaveProvider.BufferedBytes < (2 * SampleRateK * msDataPerFrame * 8))
                {
                    sendAudioSyncFrameTimes++;
                    if (sendAudioSyncFrameTimes > NAudioRecorder.NumbersOfBuffers)
                    {
                        sendAudioSyncFrameTimes = 0;
                        UsbHid_Audio_SendSyncPacket(1);
                    }
                }
                else if (bufferedWaveProvider.BufferedBytes >= (2 * SampleRateK * msDataPerFrame * 15))
                {
                    sendAudioSyncFrameTimes++;
                    if (sendAudioSyncFrameTimes > NAudioRecorder.NumbersOfBuffers)
                    {
                        sendAudioSyncFrameTimes = 0;
                        UsbHid_Audio_SendSyncPacket(2);
                    }
                }

            }
        }


        //声卡扬声器音频输入处理，给AEC提供数据支持，如果是降噪处理后，那么这个地方就可以生成需要进行降噪处理后的声音
        private void OnAudioInput(byte[] report)                             //第一个字节是Report ID，值为0xAA，第2个字节为数据增益倍数，0~255倍
        {
            byte[] soft_buf = new byte[(2 * SampleRateK * msDataPerFrame)];
            AudioInputFrames++;
            Presenter.UsbHid.ResetNoInputCount();
            try
            {
                adpcm.adpcm_Decoder(report, 1, SampleRateK * msDataPerFrame, ref soft_buf);

                soft_buf.CopyTo(SoftMode_AudioInput_Bufferout, SoftMode_Input_Bufferout_len);
                SoftMode_Input_Bufferout_len += (2 * (SamplesPerFrame/SoftMode_BufferMilliseconds));

                if (SoftMode_Input_Bufferout_len >= (2 * SamplesPerFrame))
                {
                    byte[] denoise_buf = new byte[2 * SamplesPerFrame];
                    SoftMode_Input_Bufferout_len = 0;
                    //进行放大、缩小的处理
                    Mic_EnlargeVolume(SoftMode_AudioInput_Bufferout, 2 * SamplesPerFrame);
                    if ((isDenoise == true) && (speexdspisload == true) && (speexdsp != null))
                    {
                        if (play_buf != null)
                        {
                            speexdsp.Speexdsp_AEC_Frame(SoftMode_AudioInput_Bufferout, play_buf, denoise_buf);
                        }
                        else
                        {
                            SoftMode_AudioInput_Bufferout.CopyTo(denoise_buf, 0);
                        }
                        if (speexdsp.Speexdsp_DenoiseAFrame(denoise_buf) == 1)

                        {
                            bufferedWaveProvider.AddSamples(denoise_buf, 0, 2 * SamplesPerFrame);
                        }
                        if (AEC_Enable==true)
                        {
                            GetSpeaker_Data(denoise_buf, 2 * SamplesPerFrame);
                        }
                    }
                    else
                    {
                        bufferedWaveProvider.AddSamples(SoftMode_AudioInput_Bufferout, 0, 2 * SamplesPerFrame);
                        if (AEC_Enable == true)
                        {
                            GetSpeaker_Data(SoftMode_AudioInput_Bufferout, 2 * SamplesPerFrame);
                        }
                    }

                    AudioSync();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("OnAudioInput error：" + e.Message);
            }
        }

        public  bool UsbHid_AudioInit()
        {
            HidDev_AudioCh = new UsbDevice();
            try
            {
                if (HidDev_AudioCh.Open(0x0C45, 0x8206, 0x8101, 1, 0xFF01))
                {
                    HidDev_AudioCh.IsConnected = true;

                    HidDev_AudioCh.dataReceived += OnAudioInput;
                    return true;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("打开AUDIO通道异常：" + e.Message);
            }
            return false;
        }
        private  void UsbHid_Audio_SendSyncPacket(byte toofast)
        {
            byte[] SendPayload = { 0xb2, toofast, 0x00, 0x00 };  //2 is too fast, 1 is too slow
            HidDev_AudioCh?.write(SendPayload);
        }

        //把发送的数据混合进自己需要对比处理的缓存队列，用于与录制到的数据进行对比分析
        private void GetSpeaker_Data(byte[] Buffer, int byteslength)
        {
            int bufferLen = (2 * SamplesPerFrame) * AEC_prolong_Time;
            if ((byteslength>0) && (byteslength < bufferLen))    //20(回声消除时延)*2(640byte)
            {
                if (play_buf == null)
                {
                    play_buf = new byte[bufferLen];
                }
                if (play_buf.Length >= bufferLen)
                {
                    Array.Copy(play_buf, byteslength, play_buf, 0, (bufferLen - byteslength));
                    Array.Copy(Buffer, 0, play_buf, (bufferLen - byteslength), byteslength);
                }
                else
                {
                    if ((play_buf.Length + byteslength) >= bufferLen)
                    {
                        byteslength = bufferLen - play_buf.Length;
                    }
                    Array.Resize(ref play_buf, play_buf.Length + byteslength);
                    Array.Copy(Buffer, 0, play_buf, play_buf.Length - byteslength, byteslength);
                }
            }

        }

        //传进来的字节都uint8_t类型的，要转出uint16_t类型，因为是小端，所以实际逻辑得先取高位
        //举个例子： 0xe5, 0xff   （-27） 前一位是低位，后一位是高位，所以是0xffe5，要转成int32_t
        //c#语言中，byte到int类型的转换，实际上数字是高字节在后面，正好实现转换相反值的效果，仅仅在符号为处理的逻辑不一样，变通一下即可
        double VolumeEnlargeVal;
        private void Mic_EnlargeVolume(byte[] buffer, int byte_len)
        {
            if (VolumeEnlargeVal != 100.0)
            {
                int buffer_data;
                for (int i = 0; i < byte_len;)
                {
                    buffer_data = (buffer[i + 1] << 8);
                    buffer_data += buffer[i];
                    if ((buffer[i + 1] & 0x80) == 0x80)
                    {
                        buffer_data = (int)(buffer_data | 0xFFFF0000);
                    }
                    buffer_data = (int)(buffer_data * VolumeEnlargeVal);
                    if (buffer_data > 32767)
                    {
                        buffer_data = 32767;
                    }
                    else if (buffer_data < -32768)
                    {
                        buffer_data = -32768;
                    }

                    buffer[i + 1] = (byte)(buffer_data >> 8);
                    buffer[i] = (byte)(buffer_data);
                    i += 2;
                }
            }
        }
    }
}
