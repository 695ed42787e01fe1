using System;
using System.Diagnostics;
using System.IO;
using Presenter;
using Xunit;

namespace Presenter.Tests
{
    public class LoggerTests
    {
        // 日志: App 在启动时加入 Logger, 之后的 Trace 行写入当天的日志文件
        [Fact]
        public void TraceLineAfterStartLandsInTodaysLogFile()
        {
            string line = "logger test " + Guid.NewGuid();
            Logger logger = new Logger();
            Trace.Listeners.Add(logger);
            try
            {
                Trace.WriteLine(line);
            }
            finally
            {
                Trace.Listeners.Remove(logger);
            }

            string file = Logger.GetTodayLogFilename();
            Assert.EndsWith(DateTime.Now.ToString("yyyy-MM-dd") + ".log", file);
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Assert.Contains(line, new StreamReader(stream).ReadToEnd());
            }
        }
    }
}
