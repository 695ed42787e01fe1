using System;
using System.Linq;
using System.Reflection;
using Audio_Speexdsp;
using Audio_Wave;
using Presenter;
using Presenter.Audio.ADPCM;
using Xunit;

namespace Presenter.Tests
{
    // 麦克风转发: 设备的 ADPCM 音频解码为 16 位 PCM, 再经 speexdsp 回声消除和降噪
    public class AudioTests
    {
        private const int SampleRate = 16000;
        private const int SamplesPerFrame = 320;     // 与 NAudioRecorder 相同

        private static short Sample(byte[] pcm, int i)
        {
            return BitConverter.ToInt16(pcm, 2 * i);
        }

        private static double Level(byte[] pcm)
        {
            double sum = 0;
            for (int i = 0; i < pcm.Length / 2; i++)
            {
                sum += Sample(pcm, i) * (double)Sample(pcm, i);
            }
            return Math.Sqrt(sum / (pcm.Length / 2));
        }

        // 音频报告: [0]=0xAA, [1..2] 预测值(高位在前), [3] 步长索引, [4..] 每字节两个 4 位样本(高 4 位在前)
        [Fact]
        public void DeviceAudioReportDecodesToPcm()
        {
            byte[] report = new byte[84];
            report[0] = 0xAA;
            report[1] = 0x03;
            report[2] = 0xE8;            // 1000
            report[4] = 0x77;
            report[5] = 0x7F;
            byte[] pcm = new byte[2 * 160];

            new ADPCM().adpcm_Decoder(report, 1, 160, ref pcm);

            Assert.Equal(1011, Sample(pcm, 0));
            Assert.Equal(1041, Sample(pcm, 1));
            Assert.Equal(1104, Sample(pcm, 2));
            Assert.True(Sample(pcm, 3) < 1104);     // 符号位: 减
            Assert.NotEqual(0, Sample(pcm, 159));   // 超过 128 个样本的帧也写到末尾
        }

        // 回声参考缓存比当前回声时延短(时延设置在采集开始后才变大): 播放过的数据仍接在末尾
        [Fact]
        public void PlayedSamplesReachTheShorterEchoReference()
        {
            NAudioRecorder recorder = new NAudioRecorder();
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            FieldInfo reference = typeof(NAudioRecorder).GetField("play_buf", flags);
            reference.SetValue(recorder, new byte[2 * SamplesPerFrame * 10]);
            typeof(NAudioRecorder).GetField("AEC_prolong_Time", flags).SetValue(recorder, 20);
            byte[] played = Enumerable.Range(1, 2 * SamplesPerFrame).Select(i => (byte)i).ToArray();

            typeof(NAudioRecorder).GetMethod("GetSpeaker_Data", flags).Invoke(recorder, new object[] { played, played.Length });

            byte[] echo = (byte[])reference.GetValue(recorder);
            Assert.Equal(played, echo.Skip(echo.Length - played.Length));
        }

        [Fact]
        public void SpeexdspCancelsEchoAndReducesNoise()
        {
            LocalConfig.ClearMyRegisters();          // 不开静音检测: 每帧都算语音
            Speexdsp speexdsp = new Speexdsp();
            Assert.Equal(ERR_Speexdsp.ERRCODE_SPEEXDSP_OK, speexdsp.Speexdsp_Init(SampleRate, SamplesPerFrame));
            try
            {
                Random random = new Random(1);
                byte[] echo = new byte[2 * SamplesPerFrame];
                byte[] mic = new byte[2 * SamplesPerFrame];
                byte[] output = new byte[2 * SamplesPerFrame];
                double micLevel = 0, outLevel = 0;
                for (int n = 0; n < 300; n++)
                {
                    for (int i = 0; i < SamplesPerFrame; i++)
                    {
                        short s = (short)random.Next(-4000, 4000);
                        BitConverter.GetBytes(s).CopyTo(echo, 2 * i);
                        BitConverter.GetBytes((short)(s / 2)).CopyTo(mic, 2 * i);
                    }
                    speexdsp.Speexdsp_AEC_Frame(mic, echo, output);
                    micLevel = Level(mic);
                    outLevel = Level(output);
                }
                Assert.True(outLevel < micLevel / 10, string.Format("echo {0} -> {1}", micLevel, outLevel));

                double noiseLevel = 0, denoisedLevel = 0;
                for (int n = 0; n < 100; n++)
                {
                    byte[] noise = new byte[2 * SamplesPerFrame];
                    for (int i = 0; i < SamplesPerFrame; i++)
                    {
                        BitConverter.GetBytes((short)random.Next(-1000, 1000)).CopyTo(noise, 2 * i);
                    }
                    noiseLevel = Level(noise);
                    Assert.Equal(1, speexdsp.Speexdsp_DenoiseAFrame(noise));
                    denoisedLevel = Level(noise);
                }
                Assert.True(denoisedLevel < noiseLevel / 2, string.Format("noise {0} -> {1}", noiseLevel, denoisedLevel));
            }
            finally
            {
                speexdsp.Speexdsp_Destroy();
            }
            Assert.Equal(0, speexdsp.Speexdsp_DenoiseAFrame(new byte[2 * SamplesPerFrame]));
        }
    }
}
