using HidSharp;
using HidSharp.Reports;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Presenter
{
    // USB接收器的一个HID集合(按Usage Page区分: 0xFF00控制, 0xFF01音频), 基于HidSharp
    public class UsbDevice : IDisposable
    {
        public delegate void dataReceivedEvent(byte[] report);
        public delegate void deviceRemovedEvent();

        // 在读线程中触发; report[0]为Report ID
        public event dataReceivedEvent dataReceived;
        // 接收器拔出时触发一次(主动close不触发)
        public event deviceRemovedEvent deviceRemoved;

        private const int ReadTimeoutMs = 500;   // 读超时, 读线程借此检查是否已关闭

        private readonly object m_Lock = new object();
        private volatile HidStream stream;       // 当前打开的流, close后为null
        private Thread readThread;
        private byte outReportId;
        private int outReportLength;
        private HashSet<byte> inReportIds;       // 本集合的输入报告ID(设备使用ID时过滤其他集合的报告)

        public bool IsConnected
        {
            get; set;
        }

        // 打开接收器: vid + pid0或pid1, 含usagePage集合的第n个(从1计)设备接口
        // 调用者均传1, 即取找到的第一个接收器
        public bool Open(int vid, int pid0, int pid1, int n, int usagePage)
        {
            close();

            int found = 0;
            foreach (int pid in new int[] { pid0, pid1 })
            {
                foreach (HidDevice dev in DeviceList.Local.GetHidDevices(vid, pid))
                {
                    ReportDescriptor descriptor;
                    try
                    {
                        descriptor = dev.GetReportDescriptor();
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("读取HID报告描述符失败: " + e.Message);
                        continue;
                    }

                    DeviceItem item = descriptor.DeviceItems.FirstOrDefault(
                        d => d.Usages.GetAllValues().Any(u => (u >> 16) == (uint)usagePage));
                    if (item == null || ++found < n)
                    {
                        continue;
                    }

                    HidStream s;
                    if (!dev.TryOpen(out s))
                    {
                        Trace.WriteLine("打开HID设备失败: " + dev.DevicePath);
                        return false;
                    }
                    s.ReadTimeout = ReadTimeoutMs;

                    Report outReport = item.OutputReports.FirstOrDefault();
                    lock (m_Lock)
                    {
                        outReportId = outReport != null ? outReport.ReportID : (byte)0;
                        outReportLength = dev.GetMaxOutputReportLength();
                        inReportIds = descriptor.ReportsUseID
                            ? new HashSet<byte>(item.InputReports.Select(r => r.ReportID)) : null;
                        stream = s;
                        IsConnected = true;
                        readThread = new Thread(ReadTask);
                        readThread.IsBackground = true;
                        readThread.Start(new object[] { s, dev.GetMaxInputReportLength() });
                    }
                    Trace.WriteLine(string.Format("HID设备已打开: {0:X4}:{1:X4} page {2:X4}", vid, pid, usagePage));
                    return true;
                }
            }
            return false;
        }

        // 读线程: 直到流被close或设备拔出
        private void ReadTask(object param)
        {
            object[] args = (object[])param;
            HidStream s = (HidStream)args[0];
            byte[] buf = new byte[Math.Max(1, (int)args[1])];

            while (true)
            {
                int count;
                try
                {
                    count = s.Read(buf);
                }
                catch (TimeoutException)
                {
                    if (!ReferenceEquals(stream, s))
                    {
                        return;
                    }
                    continue;
                }
                catch (Exception e)
                {
                    // IOException: 设备拔出; ObjectDisposedException: 已close
                    Trace.WriteLine("HID读取结束: " + e.Message);
                    break;
                }

                if (count <= 0 || (inReportIds != null && !inReportIds.Contains(buf[0])))
                {
                    continue;
                }

                dataReceivedEvent handler;
                lock (m_Lock)
                {
                    if (!ReferenceEquals(stream, s))
                    {
                        return;
                    }
                    handler = dataReceived;
                }
                if (handler != null)
                {
                    byte[] report = new byte[count];
                    Array.Copy(buf, report, count);
                    try
                    {
                        handler(report);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("HID数据处理异常: " + e.Message);
                    }
                }
            }

            // 读失败: 若不是主动close, 即接收器已拔出
            deviceRemovedEvent removed;
            lock (m_Lock)
            {
                if (!ReferenceEquals(stream, s))
                {
                    return;
                }
                stream = null;
                readThread = null;
                IsConnected = false;
                removed = deviceRemoved;
            }
            s.Dispose();
            Trace.WriteLine("HID设备已移除");
            if (removed != null)
            {
                removed();
            }
        }

        // 发送: 报告ID + 命令字节, 补齐到输出报告长度
        public void write(byte[] data)
        {
            lock (m_Lock)
            {
                if (stream == null)
                {
                    return;
                }

                byte[] report = new byte[Math.Max(outReportLength, data.Length + 1)];
                report[0] = outReportId;
                Array.Copy(data, 0, report, 1, data.Length);
                try
                {
                    stream.Write(report);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("HID发送失败: " + e.Message);
                }
            }
        }

        // 关闭: 未打开时也可调用; 之后同一对象可再次Open, 已挂的事件处理被清除
        public void close()
        {
            HidStream s;
            Thread t;
            lock (m_Lock)
            {
                s = stream;
                t = readThread;
                stream = null;
                readThread = null;
                IsConnected = false;
                dataReceived = null;
                deviceRemoved = null;
            }

            if (s != null)
            {
                s.Dispose();
            }
            if (t != null && t != Thread.CurrentThread)
            {
                t.Join();
            }
        }

        public void Dispose()
        {
            close();
        }
    }
}
