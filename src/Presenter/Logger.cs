using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Presenter
{
    /// <summary>
    /// 日志: 每天一个文件, LocalApplicationData\Presenter\yyyy-MM-dd.log
    /// 每次写入时打开、写完关闭(共享读写), 上传日志时可直接复制当天的文件
    /// </summary>
    public class Logger : TraceListener
    {
        private static readonly object fileLock = new object();
        private bool lineStart = true;

        public static string GetTodayLogFilename()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Presenter");
            return Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        }

        public override void Write(string message)
        {
            Append(message, false);
        }

        public override void WriteLine(string message)
        {
            Append(message, true);
        }

        private void Append(string message, bool endLine)
        {
            lock (fileLock)
            {
                try
                {
                    string filename = GetTodayLogFilename();
                    Directory.CreateDirectory(Path.GetDirectoryName(filename));
                    using (FileStream stream = new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        if (lineStart)
                        {
                            writer.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " ");
                        }
                        writer.Write(message);
                        if (endLine)
                        {
                            writer.WriteLine();
                        }
                    }
                    lineStart = endLine;
                }
                catch (IOException)
                {
                    // 写日志失败不影响程序运行
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }

    /// <summary>
    /// 程序退出时结束日志
    /// </summary>
    public static class LogCollect
    {
        public static void Shutdown()
        {
            Trace.WriteLine("程序退出");
            Trace.Flush();
        }
    }
}
