using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;

namespace Presenter.Updater
{
    // 在线升级: 读取服务器上的版本信息, 后台下载新版本程序(须与当前程序同一签名者), 以 setup "<当前程序>" 启动它完成替换
    internal class Updater
    {
        private static readonly Updater instance = new Updater();
        private string versionUrl = "https://files.example/normal/version.xml";
        private int busy;               // 1: 正在检查或下载
        private int lastPercent;
        private string updateFile;      // 已下载好的新版本程序

        public event EventHandler<UpdaterEventArgs> UpdateEvent;

        private Updater()
        {
        }

        public static Updater Instance
        {
            get
            {
                return instance;
            }
        }

        // 返回: <0 出错, 0 已是最新, 1 新版本已下载好, 2 有新版本
        public int GetLastVersion(ref string version, ref string url, ref string stabled, ref string characters)
        {
            try
            {
                XDocument xdoc = XDocument.Load(versionUrl);
                foreach (XElement element in xdoc.Descendants())
                {
                    string name = element.Name.ToString();
                    if (string.Equals(name, "version", StringComparison.OrdinalIgnoreCase))
                    {
                        version = element.Value.Trim();
                    }
                    else if (string.Equals(name, "url", StringComparison.OrdinalIgnoreCase))
                    {
                        url = element.Value.Trim();
                    }
                    else if (string.Equals(name, "stabled", StringComparison.OrdinalIgnoreCase))
                    {
                        stabled = element.Value.Trim();
                    }
                    else if (string.Equals(name, "characters", StringComparison.OrdinalIgnoreCase))
                    {
                        characters = element.Value;
                    }
                }

                string local = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                Trace.WriteLine(string.Format("升级: 服务器版本 {0}, 本地版本 {1}", version, local));
                if (AuthorCheck.GetVersion(version) <= AuthorCheck.GetVersion(local))
                {
                    return 0;
                }

                string file = GetUpdateFile(version);
                if (File.Exists(file))
                {
                    updateFile = file;
                    return 1;
                }
                return 2;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("升级: 获取版本信息失败: {0}", ex.Message));
            }
            return -1;
        }

        // 后台检查并下载新版本, 结果通过 UpdateEvent 通知
        public void CheckUpdate()
        {
            if (Interlocked.Exchange(ref busy, 1) == 1)
            {
                RaiseEvent(UpdaterEvent.Busy, 0);
                return;
            }

            Task.Factory.StartNew(() =>
            {
                string version = "";
                string url = "";
                string stabled = "";
                string characters = "";
                int ret = GetLastVersion(ref version, ref url, ref stabled, ref characters);
                if (ret != 2)
                {
                    Interlocked.Exchange(ref busy, 0);
                    if (ret < 0)
                    {
                        RaiseEvent(UpdaterEvent.GetVersionError, 0);
                    }
                    else if (ret == 0)
                    {
                        RaiseEvent(UpdaterEvent.LastestEquiped, 0);
                    }
                    else
                    {
                        RaiseEvent(UpdaterEvent.LastestDownloaded, 100);
                    }
                    return;
                }

                Download(url, GetUpdateFile(version));
            });
        }

        // 启动新版本程序, 由它覆盖当前程序 (App.OnStartup 的 setup 参数)
        public void ApplyUpdate()
        {
            try
            {
                string curr = Process.GetCurrentProcess().MainModule.FileName;
                Trace.WriteLine(string.Format("升级: 启动 {0}", updateFile));
                Process.Start(new ProcessStartInfo(updateFile, string.Format("setup \"{0}\"", curr)));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("升级: 启动新版本失败: {0}", ex.Message));
            }
        }

        private void Download(string url, string file)
        {
            // 先下载到临时文件, 完成且签名相符后再改名, 未下载完或签名不符的文件不会被当作新版本
            string temp = file + ".tmp";
            WebClient client = new WebClient();
            lastPercent = 0;
            client.DownloadProgressChanged += (s, e) =>
            {
                if (e.ProgressPercentage != lastPercent)
                {
                    lastPercent = e.ProgressPercentage;
                    RaiseEvent(UpdaterEvent.DownloadProcess, e.ProgressPercentage);
                }
            };
            client.DownloadFileCompleted += (s, e) =>
            {
                client.Dispose();
                UpdaterEvent result = UpdaterEvent.Unknow;
                try
                {
                    if (e.Error != null)
                    {
                        Trace.WriteLine(string.Format("升级: 下载失败: {0}", e.Error.Message));
                        File.Delete(temp);
                    }
                    else if (!e.Cancelled && !IsSignedLikeMe(temp))
                    {
                        Trace.WriteLine(string.Format("升级: 下载的程序签名无效或签名者不同, 已删除: {0}", url));
                        File.Delete(temp);
                    }
                    else if (!e.Cancelled)
                    {
                        File.Delete(file);
                        File.Move(temp, file);
                        updateFile = file;
                        result = UpdaterEvent.DownloadCompleted;
                        Trace.WriteLine(string.Format("升级: 下载完成: {0}", file));
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("升级: 保存下载文件失败: {0}", ex.Message));
                }
                Interlocked.Exchange(ref busy, 0);
                RaiseEvent(result, 100);
            };

            try
            {
                Trace.WriteLine(string.Format("升级: 开始下载 {0}", url));
                client.DownloadFileAsync(new Uri(url), temp);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("升级: 下载失败: {0}", ex.Message));
                client.Dispose();
                Interlocked.Exchange(ref busy, 0);
                RaiseEvent(UpdaterEvent.Unknow, 0);
            }
        }

        // 文件有有效的 Authenticode 签名, 且签名者与当前程序相同
        private static bool IsSignedLikeMe(string file)
        {
            try
            {
                string curr = Process.GetCurrentProcess().MainModule.FileName;
                return NativeMethods.VerifyFileSignature(file)
                    && X509Certificate.CreateFromSignedFile(file).Subject == X509Certificate.CreateFromSignedFile(curr).Subject;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("升级: 签名校验失败: {0}", ex.Message));
            }
            return false;
        }

        // 新版本程序的保存位置: LocalApplicationData\Presenter\Presenter_<版本>.exe
        private static string GetUpdateFile(string version)
        {
            string name = Assembly.GetExecutingAssembly().GetName().Name;
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), name);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return Path.Combine(dir, string.Format("{0}_{1}.exe", name, version));
        }

        // 事件在界面线程上发出
        private void RaiseEvent(UpdaterEvent ev, int percent)
        {
            Application app = Application.Current;
            if (app == null)
            {
                return;
            }
            app.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateEvent?.Invoke(this, new UpdaterEventArgs(ev, percent));
            }));
        }
    }
}
