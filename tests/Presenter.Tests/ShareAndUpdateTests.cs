using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using Presenter;
using Presenter.Model;
using Xunit;

namespace Presenter.Tests
{
    public class ShareAndUpdateTests
    {
        // 文件/日志分享: 上传服务器的 JSON 应答按 MainWindow 的方式读出
        [Fact]
        public void UploadResponseReadsTheServersJson()
        {
            string json = "{\"DownloadUrl\":\"https://files.example/d/7f3a\",\"SecurityCode\":\"5821\",\"FileName\":\"talk.pptx\","
                + "\"FileSize\":1048576,\"Logo\":\"https://files.example/logo.png\",\"Expired\":1781049600}";
            DataContractJsonSerializer js = new DataContractJsonSerializer(typeof(UploadResponse));
            UploadResponse ret = (UploadResponse)js.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(json)));

            Assert.Equal("https://files.example/d/7f3a", ret.DownloadUrl);
            Assert.Equal("5821", ret.SecurityCode);
            Assert.Equal("talk.pptx", ret.FileName);
            Assert.Equal(1048576u, ret.FileSize);
            Assert.Equal("https://files.example/logo.png", ret.Logo);
            Assert.Equal(1781049600ul, ret.Expired);
        }

        // 升级: 版本按各段数值比较, 不按字符串
        [Fact]
        public void VersionsCompareByTheirParts()
        {
            Assert.True(AuthorCheck.GetVersion("1.2.10.0") > AuthorCheck.GetVersion("1.2.9.0"));
            Assert.True(AuthorCheck.GetVersion("2.0.0.0") > AuthorCheck.GetVersion("1.65535.0.0"));
            Assert.Equal(AuthorCheck.GetVersion("1.0.0.0"), AuthorCheck.GetVersion("1.0.0.0"));
        }

        // 版本服务器不可达时返回错误 (<0), 不抛出
        [Fact]
        public void UnreachableVersionServerIsAnError()
        {
            string version = "", url = "", stabled = "", characters = "";
            Assert.True(Presenter.Updater.Updater.Instance.GetLastVersion(ref version, ref url, ref stabled, ref characters) < 0);
        }

        // 下载的新版本程序没有与本程序相同的有效签名: 不留作新版本, 下次仍是"有新版本"而非"已下载好"
        [Fact]
        public void DownloadWithoutTheProgramsSignatureIsNotKept()
        {
            Presenter.Updater.Updater updater = Presenter.Updater.Updater.Instance;
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            FieldInfo versionUrl = typeof(Presenter.Updater.Updater).GetField("versionUrl", flags);
            string saved = (string)typeof(Presenter.Updater.Updater).GetMethod("GetUpdateFile", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { "999.0.0.0" });
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(dir, "new.exe");
            File.WriteAllBytes(exe, new byte[] { 0x4D, 0x5A, 0x90, 0x00 });
            File.WriteAllText(Path.Combine(dir, "version.xml"),
                "<update><version>999.0.0.0</version><url>" + new Uri(exe).AbsoluteUri + "</url></update>");
            object oldUrl = versionUrl.GetValue(updater);
            versionUrl.SetValue(updater, Path.Combine(dir, "version.xml"));
            try
            {
                File.Delete(saved);
                updater.CheckUpdate();
                FieldInfo busy = typeof(Presenter.Updater.Updater).GetField("busy", flags);
                for (int n = 0; n < 200 && (int)busy.GetValue(updater) == 1; n++)
                {
                    Thread.Sleep(50);
                }

                string version = "", url = "", stabled = "", characters = "";
                Assert.Equal(2, updater.GetLastVersion(ref version, ref url, ref stabled, ref characters));
            }
            finally
            {
                versionUrl.SetValue(updater, oldUrl);
                File.Delete(saved);
                Directory.Delete(dir, true);
            }
        }
    }
}
