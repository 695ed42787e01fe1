using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using Presenter;
using Xunit;

namespace Presenter.Tests
{
    public class DeviceTests
    {
        // 接收器: 没有插入时打开失败, 不发出任何事件, 关闭总是安全的
        [Fact]
        public void OpenWithoutReceiverFailsQuietly()
        {
            UsbDevice device = new UsbDevice();
            int events = 0;
            device.dataReceived += report => events++;
            device.deviceRemoved += () => events++;

            Assert.False(device.Open(0x0c45, 0x8206, 0x8101, 1, 0xFF00));
            Assert.False(device.IsConnected);
            device.write(new byte[] { 0x5A, 0, 0, 0, 0, 0, 0, 0 });
            device.close();
            Assert.False(device.Open(0x0c45, 0x8206, 0x8101, 1, 0xFF01));
            device.Dispose();
            Assert.Equal(0, events);
        }

        // USB 线程启动后找不到接收器: 未插入、未打开
        [Fact]
        public void UsbThreadWithoutReceiverReportsNoDevice()
        {
            LocalConfig.ClearMyRegisters();
            UsbHid.Init();
            try
            {
                UsbHid.Start();
                Assert.False(UsbHid.IsDeviceInsert());
                Assert.False(UsbHid.IsDeviceOpen());
            }
            finally
            {
                UsbHid.Exit();
                UsbHid.OpenUsbTask();
            }
        }

        // 倒计时: 设置中的定时器恢复为设备闹铃, 剩余时间从开始时间算起; 已到时则不再计时
        [Fact]
        public void TimerSettingsBecomeTheDeviceAlarm()
        {
            LocalConfig.ClearMyRegisters();
            ulong now = StaticMethods.GetTimeStamp();
            LocalConfig.SetTimerEnable(true);
            LocalConfig.SetTimerDuration(600);
            LocalConfig.SetTimerStart(now - 60);
            UsbHid.InitAlarm();
            uint rest = UsbHid.GetAlaramResTime();
            Assert.InRange(rest, 538u, 540u);
            Assert.Equal(600u, UsbHid.GetAlaramTime());

            LocalConfig.SetTimerStart(now - 601);
            Assert.False(LocalConfig.GetTimerEnable(true));
            Assert.True(LocalConfig.GetTimerEnable(false));
            UsbHid.InitAlarm();
            Assert.Equal(0u, UsbHid.GetAlaramResTime());
        }

        // 数字激光: 光点离开屏幕后落到相邻屏幕的边缘以内, 不被推出屏幕
        [Fact]
        public void SpotCrossesIntoTheNeighbouringScreen()
        {
            Rect left = new Rect(0, 0, 1000, 1000);
            Rect middle = new Rect(1200, 0, 1000, 1000);
            Rect right = new Rect(2200, 0, 1000, 1000);
            MethodInfo update = typeof(UsbHid).GetMethod("SpotUpdate", BindingFlags.NonPublic | BindingFlags.Static);
            double factor = 0;

            UsbHid.SpotReset(new Rect(0, 0, 3200, 1000), new List<Rect> { left, middle, right }, new Point(1210, 500), 1.0);
            update.Invoke(null, new object[] { -30, 0, 0u });
            Point spot = UsbHid.SpotPosition(ref factor);
            Assert.Equal(970, spot.X);
            Assert.True(left.Contains(spot));

            Rect top = new Rect(0, 0, 1000, 1000);
            Rect bottom = new Rect(0, 1200, 1000, 1000);
            UsbHid.SpotReset(new Rect(0, 0, 1000, 3200), new List<Rect> { top, bottom, new Rect(0, 2200, 1000, 1000) }, new Point(500, 1210), 1.0);
            update.Invoke(null, new object[] { 0, -30, 0u });
            spot = UsbHid.SpotPosition(ref factor);
            Assert.Equal(970, spot.Y);
            Assert.True(top.Contains(spot));
        }

        // 光点路径穿过屏幕的哪一条边
        [Fact]
        public void IntersectionNamesTheSideTheSpotLeftBy()
        {
            Rect screen = new Rect(100, 100, 800, 600);
            Assert.Equal(IntersectionSide.Left, StaticMethods.GetIntersection(new Point(110, 300), new Point(90, 300), screen));
            Assert.Equal(IntersectionSide.Right, StaticMethods.GetIntersection(new Point(890, 300), new Point(910, 310), screen));
            Assert.Equal(IntersectionSide.Top, StaticMethods.GetIntersection(new Point(500, 110), new Point(500, 50), screen));
            Assert.Equal(IntersectionSide.Buttom, StaticMethods.GetIntersection(new Point(500, 690), new Point(480, 750), screen));
            Assert.Equal(IntersectionSide.None, StaticMethods.GetIntersection(new Point(200, 200), new Point(300, 300), screen));
            // 从右边上出发、从下边离开: 算下边, 不算右边
            Assert.Equal(IntersectionSide.Buttom, StaticMethods.GetIntersection(new Point(900, 650), new Point(890, 740), screen));
        }
    }
}
