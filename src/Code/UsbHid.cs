/*
 * Drives a USB HID receiver from a background thread and turns its reports into application
 * messages. Init resets the static state and starts UsbHidTask. That thread keeps trying to open
 * the device, hooks dataReceived and deviceRemoved, then runs OnTimer_UsbTask about every 100 ms
 * until the device disconnects or Exit is called. Each incoming report is unscrambled and
 * checksummed by InputReportParser under m_Mutex, then dispatched on its command byte to a Reply
 * handler. The handlers update shared static flags (scene, black screen, self markup, battery,
 * alarm) and post HidMessage notifications to the UI thread through NotifyMessage. Status reports
 * are answered by RequestStatus, and every outgoing 8-byte report passes through OutputReport,
 * which adds a checksum and scrambles it; the spot section tracks a pointer across the screen
 * rectangles given to SpotReset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

using System.Diagnostics;
using NAudio.Wave;
using Presenter.Model;

namespace Presenter
{
    // USB设备
    public class UsbHid
    {
        #region 成员

        /// <summary>
        /// Taken by the report callback, the timer tick's counter increment, insert and remove
        /// handling, ResetNoInputCount and SetAlarm, since they all touch the same static fields.
        /// </summary>
        private static object m_Mutex = new object();
        /// <summary>
        /// Used only as an interruptible sleep: the task waits on it for 100 ms between ticks and 3
        /// s between open attempts, and OpenUsbTask sets it to end either wait early; being
        /// auto-reset, one Set releases one wait.
        /// </summary>
        private static AutoResetEvent USBTask_Event = new AutoResetEvent(false);  // 自动重置USB设备事件
        private static UsbDevice HidDev;                                          // USB设备对象
        /// <summary>
        /// Increased once per tick and cleared by status and scene reports; at the 100 ms wait, 50
        /// ticks is roughly 5 s of silence while the receiver stays plugged in.
        /// </summary>
        private static uint m_cntNoInput;                                         // 统计设备无数据次数, >= 50表示设备断电
        /// <summary>
        /// Taken from byte 3 of an ID report; sent in the low byte of the IDINFO and CONNECT lParam
        /// and used to look up the hotkey configuration.
        /// </summary>
        private static byte ProductType;                  // 产品型号

        // 输入命令
        private const byte CMD_IN_SCENCE = 0xA1;
        /// <summary>
        /// These input command codes sit in byte 1 of a decoded report, and OnInputReport switches
        /// on them; CMD_IN_EXT_MIC is a subcommand read from byte 2 of a CMD_IN_EXT report.
        /// </summary>
        private const byte CMD_IN_IDINFO = 0xA3;
        private const byte CMD_IN_STATUS = 0xA5;
        private const byte CMD_IN_BLACK = 0xA6;
        private const byte CMD_IN_QUERYKEYVAL = 0xA7;
        private const byte CMD_IN_KEYVAL = 0xA8;
        private const byte CMD_IN_SELFMARKUP = 0xAA;
        private const byte CMD_IN_EXT = 0xAB;
        private const byte CMD_IN_EXT_MIC = 0x01;

        // 输出命令
        private const byte CMD_OUT_STATUS = 0x5A;
        /// <summary>
        /// Output command codes go in byte 0 of an outgoing report before scrambling;
        /// CMD_OUT_STATUS is also looked for in byte 6 of an incoming status report.
        /// </summary>
        private const byte CMD_OUT_KEYVAL = 0x7A;

        /// <summary>
        /// Outgoing layout: command in byte 0, payload in bytes 1-5, the inverted scramble key in
        /// byte 6 and the checksum in byte 7 (see OutputReport).
        /// </summary>
        private const int DEFAULT_OUT_REPORT_SIZE = 8;

        /// <summary>
        /// The vendor ID and both product IDs are passed to UsbDevice.Open on every attempt.
        /// </summary>
        private const int VendorId = 0x0c45;
        private const int ProductId0 = 0x8206;        // 产品ID 0x8206

        private const int ProductId = 0x8101;         // 产品ID 0x8101
        
        /// <summary>
        /// Built little-endian from bytes 5-7 of an ID report, so it never exceeds 24 bits; stored
        /// in the config as a decimal string.
        /// </summary>
        private static uint DeviceId;                 // USB接收器设备ID
        /// <summary>
        /// Values 0 and 255 are rejected by ReplyIdInfo; see IsOnlyDotVersion for the spot-only
        /// range.
        /// </summary>
        private static byte FirmwareVersion;          // 固件版本
        /// <summary>
        /// Keeps only the low nibble, and only when the high nibble is its complement; otherwise it
        /// is 0.
        /// </summary>
        private static byte ProductBrand;             // 固件厂牌

        /// <summary>
        /// Checked by both loops in UsbHidTask; once set, the thread leaves after its current wait.
        /// </summary>
        private static bool m_bTaskExit = false;           // 设备线程退出
        /// <summary>
        /// True from OnInserted until OnRemoved, while the receiver is open; m_bDeviceOpened
        /// separately tracks whether the handheld is powered, as seen through status reports.
        /// </summary>
        private static bool m_bDeviceInsert = false;       // 设备插入
        private static bool m_bDeviceOpened = false;       // USB设备电源打开

        /// <summary>
        /// Device reports and the public setters both toggle these mode flags; any scene activity
        /// turns black screen and self markup off.
        /// </summary>
        private static bool m_bBlackScreen = false;        // 黑屏模式(场景关闭状态)
        private static bool m_bSelfMarkup = false;         // 全时标注(场景关闭状态)
        private static bool m_bSceneOpen = false;          // 场景开启
        /// <summary>
        /// Follows the double-click laser setting; while true, ReplyScence refuses to switch
        /// scenes.
        /// </summary>
        private static bool m_bSceneOnlyLaser = false;     // 场景无坐标指示
        /// <summary>
        /// Never 0 after Init; sent as the scene code in status byte 2 and compared with the 1-3
        /// codes in scene reports.
        /// </summary>
        private static Scene curScene;                     // 当前场景
        /// <summary>
        /// SetSpeed keeps it in 0-100; sent as byte 4 of every status report.
        /// </summary>
        private static byte curSpeed;                       // 幻灯片速率

        /// <summary>
        /// While true, status replies set bit 5 of byte 1; a valid ID report clears it and removal
        /// sets it again. Until it is cleared, the CONNECT notification is held back.
        /// </summary>
        private static bool m_bNotGotID = true;            // 尚未获取到设备的ID信息
        /// <summary>
        /// Sent as bit 4 of status byte 1; SetSelfDefinedKey sets it, and a key query or an echoed
        /// status command clears it.
        /// </summary>
        private static bool m_bKeyDirty = false;           // 键值不一致，需要强制下位机同步

        /// <summary>
        /// Sent as bit 6 of status byte 1; cleared when a CMD_IN_KEYVAL report has been applied.
        /// </summary>
        private static bool m_bUnGetPresenterKeys = true;  // 未从设备读取按键数据

        // 定时器
        private static bool isAlarmOpen;      // 定时器开启标志
        /// <summary>
        /// Set once the countdown elapses and cleared only when the device sets bit 3 of status
        /// byte 2; reported as bit 1 of byte 1.
        /// </summary>
        private static bool isAlarmOvertime;  // 定时时间超时
        /// <summary>
        /// Start time and interval are in the seconds of StaticMethods.GetTimeStamp; the rest time
        /// is whole minutes rounded up.
        /// </summary>
        private static ushort alarmRestTime;  // 剩余时间 (单位: 分钟)
        private static uint alarmInterval;    // 时长 (单位: 秒)
        private static ulong alarmStartTime;  // 开始时间 (临时记录)

        // 电池电量等
        private static byte batteryLevel;     // 电池电量, 0-10
        /// <summary>
        /// Tracked by transition: LOWPOWER is posted only when this turns true, and only if the
        /// battery is not charging.
        /// </summary>
        private static bool isBatteryLow;     // 电池低
        private static bool isBatteryCharge;  // 电池充电
        private static bool isBatteryFull;    // 电池满电

        // 记录的聚光灯点
        private static Point spotPrevious;
        /// <summary>
        /// spotPrevious holds the point before the latest move and is used to find which screen
        /// edge was crossed.
        /// </summary>
        private static Point spotCurrent;
        /// <summary>
        /// Bounding area that every spot move is first clamped to; spotScreenRects lists the
        /// individual screens inside it.
        /// </summary>
        private static Rect spotScreenRect;
        private static List<Rect> spotScreenRects;
        /// <summary>
        /// Scale between device movement and spot coordinates; the two update paths apply it in
        /// opposite directions.
        /// </summary>
        private static double spotFactor;

        // 场景操作偏移
        private static double gOffsetX = 0;
        private static double gOffsetY = 0;
        #endregion

        #region 功能
        // 发起功能
        public static void OpenUsbTask()
        {
            // Cuts short the thread's current wait, so a reconnect attempt or tick runs now rather
            // than after up to 3 s or 100 ms.
            USBTask_Event.Set();
        }

        // Usb设备线程函数
        static void UsbHidTask()
        {
            // One UsbDevice is created per thread and reused for every reconnect attempt.
            HidDev = new UsbDevice();
            while (!m_bTaskExit)
            {
                try
                {
                    // A false result means no matching receiver was opened; control drops to the 3
                    // s wait and the loop retries.
                    if (HidDev.Open(VendorId, ProductId0, ProductId, 1, 0xFF00))
                    {
                        // Reports arrive on a separate thread, so the callback goes through
                        // OnInputReportSafe to take m_Mutex.
                        HidDev.dataReceived += new UsbDevice.dataReceivedEvent(OnInputReportSafe);
                        HidDev.deviceRemoved += new UsbDevice.deviceRemovedEvent(OnRemoved);

                        // Marks the receiver present and clears the mode flags before the tick
                        // loop starts.
                        OnInserted();

                        // The inner loop ends when the device drops or Exit is called, and control
                        // falls to the finally block.
                        while (HidDev.IsConnected && !m_bTaskExit)
                        {
                            USBTask_Event.WaitOne(100);
                            // Setting the event ends the wait early, so ticks can come faster than
                            // every 100 ms.
                            OnTimer_UsbTask();
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Trace.WriteLine("打开设备异常：" + ex.Message);
                }
                finally
                {
                    // Runs after success, failure and exception alike, so every pass closes the
                    // device before the retry wait.
                    HidDev.close();
                }
                USBTask_Event.WaitOne(3000);
            }
            Trace.WriteLine("USB线程退出");
        }

        // 通知消息 - 统一UI线程处理
        public static void NotifyMessage(HidMessage msg, uint wParam, uint lParam)
        {
            // 在UI线程中执行同步操作
            try
            {
                // BeginInvoke queues the delegate and returns at once, so the device thread never
                // waits for the UI; App receives the messages in the order they were queued.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        App app = (App)Application.Current;
                        // The exact-type test excludes subclasses of App; for an unrelated
                        // application type the cast above already throws, and the catch below logs
                        // it.
                        if (app != null && typeof(App).Equals(app.GetType()))
                        {
                            app.NotifyMessage(msg, wParam, lParam);
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("发送消息异常: " + e.Message);  
                    }
                }));
            }
            catch (Exception e)
            {
                // Catches failures to queue the delegate, such as Application.Current being null.
                Trace.WriteLine("通知消息异常: " + e.Message);
            }
        }

        // Usb设备接受数据回调
        // 注意: 该函数在辅助线程中被执行!!!!!!
        private static void OnInputReportSafe(byte[] report)
        {
            // Serializes report handling with the tick and insert/remove handlers, which read and
            // write the same static flags.
            lock (m_Mutex)
            {
                OnInputReport(report);
            }
        }

        /// <summary>
        /// Unscrambles a received report in place and checks it. The key is the bitwise NOT of byte
        /// 4 with its nibbles swapped; bytes 1-3 and 5-9 are XORed with it, and byte 4 is replaced
        /// by the key. Example: byte 4 = 0x3C gives ~0x3C = 0xC3, which swaps to 0x3C. Byte 0 is
        /// left as is, and the buffer must hold at least 10 bytes.
        /// </summary>
        private static bool InputReportParser(byte[] buf)
        {
            byte key;       // 校验异或数

            key = unchecked((byte)(~buf[4]));
            key = (byte)(((key & 0x0F) << 4) | ((key & 0xF0) >> 4));
            buf[1] = unchecked((byte)(buf[1] ^ key));
            buf[2] = unchecked((byte)(buf[2] ^ key));
            buf[3] = unchecked((byte)(buf[3] ^ key));
            buf[4] = key;
            buf[5] = unchecked((byte)(buf[5] ^ key));
            buf[6] = unchecked((byte)(buf[6] ^ key));
            buf[7] = unchecked((byte)(buf[7] ^ key));
            buf[8] = unchecked((byte)(buf[8] ^ key));
            buf[9] = unchecked((byte)(buf[9] ^ key));
            // unchecked wraps the sum to a byte, that is modulo 256; the key now in byte 4 is part
            // of it. The report is valid when this equals byte 9.
            key = unchecked((byte)(buf[1] + buf[2] + buf[3] + buf[4] + buf[5] + buf[6] + buf[7] + buf[8]));
            if (key == buf[9])
            {
                return true;
            }
            return false;   
        }

        // Usb设备接受数据回调
        // 注意: 该函数在辅助线程中被执行!!!!!!
        private static void OnInputReport(byte[] report)
        {
            // A report that fails the check is dropped, although its bytes have already been XORed
            // in place.
            if (!InputReportParser(report))
            {
                return;
            }

            switch (report[1])
            {
                case CMD_IN_IDINFO:
                    Trace.WriteLine("USB设备ID接收成功");
                    ReplyIdInfo(report);
                    break;
                case CMD_IN_STATUS:
                    ReplyStatus(report);
                    break;
                case CMD_IN_QUERYKEYVAL:
                    Trace.WriteLine("USB得到查询键值信息");
                    ReplyKeyValue(report);
                    m_bKeyDirty = false;
                    break;
                case CMD_IN_KEYVAL:
                    Trace.WriteLine("USB收到自定义按键数据包");
                    // Repacks the key setup into the 8-byte form LocalConfig takes: bits 0-1 of
                    // byte 2 with bytes 5 and 6, then bits 2-3 of byte 2 with bytes 7 and 8, then
                    // two zeros. Example: byte 2 = 0x0E puts 2 in slot 0 and 3 in slot 3.
                    byte[] keyval = new byte[]{(byte)(report[2] & 0x3), report[5], report[6],
                        (byte)((report[2] & 0xC)>>2), report[7], report[8], 0, 0};
                    LocalConfig.SetCutomerKeyval(keyval);

                    // Bits 0-1 of byte 3 hold the key up/down mode, 0-3; ReplyKeyValue sends it
                    // back in bits 6-7.
                    LocalConfig.SetKeyUpDownFunc(report[3] & 0x3);

                    // Bits 4 and 5 of byte 2 match the bits ReplyKeyValue sets in outgoing byte 1;
                    // the config is written only when a value changed.
                    bool cmd_enable = ((report[2] & 0x10) > 0);
                    if (cmd_enable != LocalConfig.GetDigiLaserKeyFunc())
                    {
                        LocalConfig.SetDigiLaserKeyFunc(cmd_enable);
                    }

                    cmd_enable = ((report[2] & 0x20) > 0);
                    if(cmd_enable != LocalConfig.GetDigiLaserKeyDClickFunc())
                    {
                        LocalConfig.SetDigiLaserKeyDClickFunc(cmd_enable);
                    }

                    NotifyMessage(HidMessage.REGETCUTOMERKEY, 0, 0);
                    // Drops bit 6 from later status replies, so the device stops being asked for
                    // its keys.
                    m_bUnGetPresenterKeys = false;
                    break;
                case CMD_IN_BLACK:
                    Trace.WriteLine("黑屏命令");
                    ReplyBlack(report);
                    break;
                case CMD_IN_EXT:
                    Trace.WriteLine("其他命令");
                    ReplyExtCmd(report);
                    break;
                case CMD_IN_SELFMARKUP:
                    Trace.WriteLine("全时标注命令");
                    ReplySelfMarkup(report);
                    break;
                case CMD_IN_SCENCE:
                    ReplyScence(report);
                    break;
                default:
                    break;
            }
        }


        // 处理读取ID命令
        private static void ReplyIdInfo(byte[] report)
        {
            // 0 and 255 count as an invalid version: the version field is already overwritten, but
            // nothing else is stored and m_bNotGotID stays set, so status replies keep asking for
            // the ID.
            FirmwareVersion = report[2];
            if ((FirmwareVersion == 0) || (FirmwareVersion == 255))
            {
                return;
            }

            ProductType = report[3];
            ProductBrand = report[8];
            // The brand byte is accepted only when its high nibble is the complement of its low
            // nibble. Example: for 0xA5, ~0xA & 0x0F = 0x5 matches, so the brand is 5; 0xA4 fails
            // and gives 0.
            if (((~((ProductBrand & 0xF0) >> 4)) & 0x0F) == (ProductBrand & 0x0F))
            {
                ProductBrand = (byte)(ProductBrand & 0x0F);
            }
            else
            {
                ProductBrand = 0;
            }

            // Example: bytes 5-7 of 0x01, 0x02, 0x03 give 0x030201 = 197121.
            DeviceId = 0;
            DeviceId |= report[5];
            DeviceId |= (uint)report[6] << 8;
            DeviceId |= (uint)report[7] << 16;

            m_bNotGotID = false;
            LocalConfig.SetDeviceId(""+DeviceId);

            // Spot-only firmware is pinned to the laser scene, because ReplyScence never switches
            // scenes for it.
            if (IsOnlyDotVersion() && curScene != Scene.Laser)
            {
                curScene = Scene.Laser;
            }

            // The alarm is reloaded from config on each valid ID report, so a reconnect resumes a
            // saved countdown that has not run out.
            InitAlarm();

            // lParam packs the brand in bits 16-23, the firmware in 8-15 and the type in 0-7;
            // brand 5, version 0x12, type 3 give 0x051203.
            NotifyMessage(HidMessage.IDINFO, 0, (uint)ProductBrand<<16|(uint)FirmwareVersion<<8|(uint)ProductType);
        }

        // 重置无数据计数
        public static void ResetNoInputCount()
        {
            // 线程锁
            lock (m_Mutex)
            {
                // Called for each status report; being public, outside code can also mark the
                // device as alive.
                m_cntNoInput = 0;
            }
        }

        // 处理状态命令
        private static void ReplyStatus(byte[] report)
        {
            byte dat0 = report[2];
            // Status byte 2 flags: bit 0 low battery, bit 1 charging, bit 2 full, bit 3 alarm
            // timeout acknowledged.
            bool islow = ((dat0 & 0x01) == 0x01);
            isBatteryCharge = ((dat0 & 0x02) == 0x02);
            isBatteryFull = ((dat0 & 0x04) == 0x04);

            // Clamped to 1-10, so a reported 0 reads as 1; GetBatteryStatus halves it later.
            batteryLevel = report[3];
            if (batteryLevel > 10)
            {
                batteryLevel = 10;
            }else if (batteryLevel < 1)
            {
                batteryLevel = 1;
            }

            if (islow && !isBatteryLow)
            {
                isBatteryLow = true;
                if (!isBatteryCharge)
                {
                    Trace.WriteLine("电池电量不足");
                    NotifyMessage(HidMessage.LOWPOWER, 1, 3);
                }
            }else if (!islow && isBatteryLow)
            {
                isBatteryLow = false;
                Trace.WriteLine("电池电量恢复正常");
            }

            // Once acknowledged, later status replies stop setting the overtime bit.
            if (((dat0 & 0x08) == 0x08))
            {
                isAlarmOvertime = false;
                Trace.WriteLine("清除闹铃事件");
            }

            // When the device echoes the status command pair in bytes 5 and 6, key dirtiness is
            // dropped and bit 6 forces a fresh key read.
            if((report[5] == CMD_IN_STATUS) && report[6] == CMD_OUT_STATUS)
            {
                m_bKeyDirty = false;
                m_bUnGetPresenterKeys = true;               // 强制读取键值
            }

            // Every status report is answered at once with the host status and the current request
            // flags.
            RequestStatus(m_bNotGotID, m_bKeyDirty, m_bUnGetPresenterKeys);

            // 收到状态命令, 设备在工作中
            ResetNoInputCount();

            // 上位机得知USB设备电源打开
            if (!m_bDeviceOpened && !m_bNotGotID)
            {
                // The handheld counts as on only after a status report and a valid ID; the mode
                // flags restart cleared, and CONNECT carries the same packed lParam as IDINFO.
                m_bDeviceOpened = true;
                m_bSceneOpen = false;
                m_bBlackScreen = false;
                m_bSelfMarkup = false;
                m_bSceneOnlyLaser = false;

                Trace.WriteLine("设备电源开启");
                NotifyMessage(HidMessage.CONNECT, 1, (uint)ProductBrand << 16 | (uint)FirmwareVersion << 8 | (uint)ProductType);
            }
        }

        // 处理场景命令
        private static void ReplyScence(byte[] report)
        {
            bool isSceneOptiDirty = false;          // 场景操作都算作脏操作
            bool isgoNext = false;

            // Bits 0-2 of byte 2 give the function: 1 marks scene activity, 2 none, 3 asks for the
            // next scene, and other values count as none. Bits 3 and 4 ask for ZOOM with wParam 0
            // or 1.
            byte dat0 = report[2];
            bool eZoom = ((dat0 & 0x08) == 0x08);
            bool cZoom = ((dat0 & 0x10) == 0x10);

            int func = dat0 & 7;
            if (func == 0x01)
            {
                isSceneOptiDirty = true;        // 不再切换场景
            } else if (func == 0x02)                       // 进入场景
            {
                isSceneOptiDirty = false;
            } else if (func == 0x03)                       // 切换场景
            {         
                isgoNext = true;                // 切换幻灯片场景
            }

            // The device's own scene code, 1-3 as in SetCurScene; 0 means none was given.
            byte spotscn = (byte)(report[3] & 7);

            // Runs under m_Mutex through OnInputReportSafe, so a scene report also counts as
            // device activity.
            m_cntNoInput = 0;

            // Switching is refused in double-click laser mode or on spot-only firmware;
            // GetNextScene saves the new scene, but no SCENE message is posted here.
            if (isgoNext && !m_bSceneOnlyLaser && !IsOnlyDotVersion())     // 切换场景
            {
                curScene = GetNextScene(curScene);
                Trace.WriteLine(string.Format("场景切换到{0:d}", curScene));
            }
            else if (isSceneOptiDirty && (spotscn != 0) && (curScene != (Scene)spotscn))
            {
                // Adopts the device's scene only during scene activity and only when it differs;
                // the message carries wParam 2 and the new scene.
                SetCurScene(spotscn);
                NotifyMessage(HidMessage.SCENE, 2, (uint)curScene);
            }

            // A zoom counts as scene activity even when the function bits did not, so it also
            // opens the scene and ends black screen or self markup.
            if (eZoom)
            {
                isSceneOptiDirty = true;                      // 缩放操作
                Trace.WriteLine("光圈放大");
                NotifyMessage(HidMessage.ZOOM, 0, 0);
            }else if (cZoom)
            {
                isSceneOptiDirty = true;                      // 缩放操作
                Trace.WriteLine("光圈缩小");
                NotifyMessage(HidMessage.ZOOM, 1, 0);
            }

            // Scene activity first leaves black screen and self markup, then opens the scene on
            // the first report or moves the spot on later ones.
            if (isSceneOptiDirty)
            {
                // 关闭黑屏/全时标注
                if (m_bBlackScreen)
                {
                    m_bBlackScreen = false;
                    Trace.WriteLine("关闭黑屏模式");
                    NotifyMessage(HidMessage.BLACKSCREEN, 0, 0);
                }
                if (m_bSelfMarkup)
                {
                    m_bSelfMarkup = false;
                    Trace.WriteLine("关闭全时标注模式");
                    NotifyMessage(HidMessage.SELFMARKUP, 0, 0);
                }

                // 开启场景
                if (!m_bSceneOpen)
                {
                    m_bSceneOpen = true;
                    gOffsetX = gOffsetY = 0;
                    NotifyMessage(HidMessage.SCENE, 1, (uint)curScene);
                }
                else
                {
                    // Bytes 5 and 6 are signed movement deltas from -128 to 127; for example, 0xFE
                    // becomes -2.
                    int dx = (sbyte)report[5];        // 坐标
                    int dy = (sbyte)report[6];
                    bool go = SpotUpdate(dx, dy, LocalConfig.GetDigitalLaserControlMode());

                    // lParam is 1 when SpotUpdate returns true and 0 otherwise.
                    NotifyMessage(HidMessage.SCENE, 0, (uint)(go ? 1 : 0));
                }
            }
            else
            {
                // A report without activity closes an open scene; wParam 2 with lParam 1 is the
                // same close message ReplyBlack and ReplySelfMarkup post.
                if (m_bSceneOpen)                         // 关闭场景
                {
                    gOffsetX = gOffsetY = 0;

                    m_bSceneOpen = false;
                    Trace.WriteLine(string.Format("关闭场景{0:d}", curScene));
                    NotifyMessage(HidMessage.SCENE, 2, 1);
                }
            }
        }

        // 处理键值读取命令
        private static void ReplyKeyValue(byte[] indata)
        {
            // Firmware version goes in bits 8-15 and product type in bits 0-7 of the lookup key.
            byte[] keyconfig = LocalConfig.GetHotkeyConfiguration(2, (uint)(FirmwareVersion<<8)|ProductType);

            byte[] buf = new byte[DEFAULT_OUT_REPORT_SIZE];
            for (int i = 0; i < DEFAULT_OUT_REPORT_SIZE; i++)
            {
                buf[i] = 0;
            }

            buf[0] = CMD_OUT_KEYVAL;

            if (keyconfig != null)
            {
                // The copy starts at byte 1, so the config must be at most 7 bytes; shorter
                // configs leave the remaining bytes zero.
                keyconfig.CopyTo(buf, 1);
            }
            // Flags ORed into byte 1 follow the layout parsed from byte 2 of a CMD_IN_KEYVAL
            // report: bit 4 laser key, bit 5 double click, bits 6-7 up/down mode.
            if(LocalConfig.GetDigiLaserKeyFunc())
            {
                buf[1] |= 0x10;
            }
            if (LocalConfig.GetDigiLaserKeyDClickFunc())
            {
                // Double-click laser mode also blocks scene switching in ReplyScence.
                m_bSceneOnlyLaser = true;
                buf[1] |= 0x20;
            }
            else
            {
                m_bSceneOnlyLaser = false;       // 坐标指示关闭
            }

            int keyupdown = LocalConfig.GetKeyUpDownFunc();
            // Example: mode 2 shifted by 6 sets 0x80.
            buf[1] |= (byte)(keyupdown << 6);

            OutputReport(buf);
        }

        // 处理黑屏命令
        private static void ReplyBlack(byte[] report)
        {
            // An open scene gets the close message, but m_bSceneOpen is not changed here. Bit 0 of
            // byte 2 then toggles black screen, with wParam 1 for on and 0 for off.
            if (m_bSceneOpen)
            {
                Trace.WriteLine(string.Format("关闭场景{0:d}", curScene));
                NotifyMessage(HidMessage.SCENE, 2, 1);
            }

            if ((report[2] & 1) == 1)
            {
                if (m_bBlackScreen)
                {
                    Trace.WriteLine("退出黑屏模式");
                    m_bBlackScreen = false;
                    NotifyMessage(HidMessage.BLACKSCREEN, 0, 0);
                }
                else
                {
                    Trace.WriteLine("开启黑屏模式");
                    m_bBlackScreen = true;
                    NotifyMessage(HidMessage.BLACKSCREEN, 1, 0);
                }
            }
        }

        // 其他命令 (麦克风)
        private static void ReplyExtCmd(byte[] report)
        {
            if (report[2] == CMD_IN_EXT_MIC)
            {
                uint miccfg;
                // Bit width and rate come from bytes 5 and 6, and are accepted only when byte 5 is
                // 0x08 or 0x10; for example, 0x10 and 0x03 give 0x1003, the same as the default.
                if ((report[5] == 0x08) || (report[5] == 0x10))
                {
                    miccfg = (uint)(report[5] << 8) | report[6];           // 位宽-采样率
                }
                else
                {
                    miccfg = 0x1003;                                       // 默认配置
                }
                
                // Bit 0 of byte 3 picks open (wParam 1) or close (0); the configuration goes in
                // lParam either way.
                if ((report[3] & 1) == 1)
                {
                    NotifyMessage(HidMessage.MIC_OPEN, 1, miccfg);
                }
                else
                {
                    NotifyMessage(HidMessage.MIC_OPEN, 0, miccfg);
                }
            }
        }

        // 处理全时标注命令
        private static void ReplySelfMarkup(byte[] report)
        {
            if (m_bSceneOpen)
            {
                Trace.WriteLine(string.Format("关闭场景{0:d}", curScene));
                NotifyMessage(HidMessage.SCENE, 2, 1);
            }

            // Bits 0-2 of byte 2: 1 enters, 0 leaves, and 2 erases only while self markup is on;
            // any other value does nothing.
            byte func = (byte)(report[2] & 0x7);
            if (func == 1)                               // 全时标注
            {
                Trace.WriteLine("开启全时标注模式");
                m_bSelfMarkup = true;
                NotifyMessage(HidMessage.SELFMARKUP, 1, 0);
            }
            else if (func == 0)                          // 退出全时标注
            {
                Trace.WriteLine("退出全时标注模式");
                m_bSelfMarkup = false;
                NotifyMessage(HidMessage.SELFMARKUP, 0, 0);
            }
            else if (func == 2)
            {
                if (m_bSelfMarkup)
                {
                    Trace.WriteLine("擦除全时标注");
                    NotifyMessage(HidMessage.SELFMARKUP, 2, 0);          // 擦除
                }
            }
        }


        // Usb设备线程定时器
        private static void OnTimer_UsbTask()
        {
            lock (m_Mutex)
            {
                m_cntNoInput += 1;
            }

            // 无数据次数过大 电源关闭
            if (m_cntNoInput >= 50 && m_bDeviceOpened)
            {
                // Runs once per power-off because m_bDeviceOpened is cleared, and the keys are
                // marked for re-reading; CONNECT 0 is posted only while the receiver is still
                // present.
                m_bDeviceOpened = false;
                m_bSceneOpen = false;
                m_bBlackScreen = false;
                m_bSceneOnlyLaser = false;

                m_bUnGetPresenterKeys = true;

                if (m_bDeviceInsert)
                {
                    Trace.WriteLine("设备电源关闭");
                    NotifyMessage(HidMessage.CONNECT, 0, 0);
                }
            }

            // -----------------
            // 定时器

            // 未开启
            if (!isAlarmOpen || alarmInterval == 0)
            {
                // With no active alarm, the remaining time is held at 0 and the tick ends.
                alarmRestTime = 0;
                return;
            }

            // Once start plus interval is reached, ALARM is posted once and the alarm is switched
            // off; isAlarmOvertime then stays set until the device acknowledges it.
            ulong nowSecs = StaticMethods.GetTimeStamp();
            if (nowSecs >= alarmStartTime + alarmInterval)
            {
                DateTime start = StaticMethods.ConvertTimeStampToDateTime(alarmStartTime);
                Trace.WriteLine(string.Format("定时时间到. 开始时间: {0}. 时长: {1}", 
                    start.ToShortTimeString(), alarmInterval));
                NotifyMessage(HidMessage.ALARM, 0, 0);

                // 关闭定时, 标注定时超时
                isAlarmOpen = false;
                alarmInterval = 0;
                alarmRestTime = 0;
                alarmStartTime = 0;
                isAlarmOvertime = true;       // 标注超时
            }
            else
            {
                alarmRestTime = ReportRestTime(nowSecs - alarmStartTime);
            }
        }

        // 接收器插入
        private static void OnInserted()
        {
            // The receiver is present, but the handheld is not yet counted as on; that waits for
            // ReplyStatus.
            lock (m_Mutex)
            {
                Trace.WriteLine("接收器插入");
                m_bDeviceInsert = true;
                m_bSceneOpen = false;
                m_bBlackScreen = false;
                m_bSelfMarkup = false;
                m_bSceneOnlyLaser = false;
                NotifyMessage(HidMessage.PLUG, 1, 0);
            }
        }

        // 接收器拔出
        private static void OnRemoved()
        {
            lock (m_Mutex)
            {
                // Posts CONNECT 0 first if the handheld was on, then PLUG 0; ID and key state are
                // reset, so the next receiver is queried from scratch.
                if (m_bDeviceOpened)
                {
                    m_bDeviceOpened = false;
                    Trace.WriteLine("设备电源关闭");
                    NotifyMessage(HidMessage.CONNECT, 0, 0);
                }
                m_bDeviceInsert = false;
                m_bSceneOpen = false;
                m_bBlackScreen = false;
                m_bSelfMarkup = false;

                m_bNotGotID = true;
                m_bUnGetPresenterKeys = true;
                Trace.WriteLine("接收器拔出");
                NotifyMessage(HidMessage.PLUG, 0, 0);
            }
        }
        #endregion

        #region 设备
        // 秒数换算为分钟(向上取整)
        private static ushort ReportRestTime(ulong secs)
        {
            // Rounds up to whole minutes: 120 s gives 2, 121 s gives 3.
            if (secs % 60 == 0)
            {
                return (ushort)(secs / 60);
            }
            else
            {
                return (ushort)(secs / 60 + 1);
            }
        }

        // 向USB设备发送状态
        // 含定时器时间信息
        private static void RequestStatus(bool nogotID, bool keydirty, bool ungotlocalkeys)
        {
            byte[] buf = new byte[DEFAULT_OUT_REPORT_SIZE];
            for (int i = 0; i < DEFAULT_OUT_REPORT_SIZE; i++)
            {
                buf[i] = 0;
            }

            buf[0] = CMD_OUT_STATUS;

            // 第1字节
            buf[1] = (byte)(((isAlarmOvertime ? 1 : 0) << 1) | (isAlarmOpen ? 1 : 0));

            // Byte 1: bit 0 alarm on, bit 1 overtime, bit 4 keys dirty, bit 5 ID wanted, bit 6
            // keys not yet read; for example, alarm on with the ID wanted gives 0x21.
            byte bit57 = (byte)(0
                | (nogotID ? 1 << 5 : 0)
                | (keydirty ? 1 << 4 : 0)              // 键值脏
                | (ungotlocalkeys ? 1 << 6 : 0));      // 未从设备读取键值
            buf[1] |= bit57;

            // 第2字节, 场景, 低四位
            byte dat0 = (byte)curScene;            // 场景
            // The scene code is sent only while a scene is open, else 0; bit 3 marks self markup.
            if (!m_bSceneOpen)
            {
                dat0 = 0;
            }

            if (m_bSelfMarkup)
            {
                dat0 |= (1 << 3);           // 全时标注
            }

            // Audio mode sets bit 5 for SOFT_SELFDEF_MICDATA, bit 6 for SOFT_MICCHANNEL and bit 7
            // for any other mode; bit 7 is also set when the app reports the microphone on.
            switch ((Audio_Wave.AUDIO_MODE)LocalConfig.GetAudioMode())
            {
                case Audio_Wave.AUDIO_MODE.SOFT_SELFDEF_MICDATA:
                    dat0 |= (1 << 5);
                    break;
                case Audio_Wave.AUDIO_MODE.SOFT_MICCHANNEL:
                    dat0 |= (1 << 6);
                    break;
                default:
                    dat0 |= (1 << 7);
                    break;
            }

            if (((App)Application.Current).GetMicStatus())
            {
                dat0 |= (1 << 7);         // 启用MIC模块
            }
            buf[2] = dat0;

            // 第3字节, 定时器时间
            if (isAlarmOpen)
            {
                // Minutes left are recomputed from the clock and rounded up, then cast to a byte;
                // for example, 90 s left sends 2.
                ulong nowSecs = StaticMethods.GetTimeStamp();
                if (nowSecs - alarmStartTime >= alarmInterval)
                {
                    alarmRestTime = 0;
                }
                else
                {
                    alarmRestTime = ReportRestTime(alarmInterval - (nowSecs - alarmStartTime));
                }
            }
            else
            {
                alarmRestTime = 0;
            }
            buf[3] = (byte)alarmRestTime;

            // 第4字节, 幻灯片速率
            buf[4] = curSpeed;

            buf[5] = 0;               // 保留

            OutputReport(buf);
        }

        // USB数据发送, 发送前必须设置校验码
        private static void OutputReport(byte[] buf)
        {
            // Nothing is sent while disconnected. The checksum is the byte sum of 0-5 before
            // scrambling. Bytes 0-5 and 7 are then XORed with the low byte of the timestamp, and
            // byte 6 carries its complement; a low byte of 0x12 puts 0xED in byte 6. Callers fill
            // bytes 0-5, and 6 and 7 are overwritten.
            if (HidDev.IsConnected)
            {
                buf[6] = 0;
                buf[7] = unchecked((byte)(buf[0] + buf[1] + buf[2] + buf[3] + buf[4] + buf[5]));

                byte toggle_key = (byte)StaticMethods.GetTimeStamp();
                buf[0] ^= toggle_key;
                buf[1] ^= toggle_key;
                buf[2] ^= toggle_key;
                buf[3] ^= toggle_key;
                buf[4] ^= toggle_key;
                buf[5] ^= toggle_key;
                buf[6] = (byte)(~toggle_key);

                buf[7] ^= toggle_key;
                
                HidDev.write(buf);
            }
        }
        #endregion

        #region 接口

        /// <summary>
        /// Resets all static state, restores the last scene and speed from config, starts the USB
        /// thread and sets up the spot fields.
        /// </summary>
        public static void Init()
        {
            m_bTaskExit = false;

            isAlarmOpen = false;
            isAlarmOvertime = false;
            alarmInterval = 0;
            alarmRestTime = 0;

            m_bDeviceInsert = false;
            m_bDeviceOpened = false;
            m_bSceneOpen = false;
            m_bBlackScreen = false;
            m_bSelfMarkup = false;
            m_cntNoInput = 0;

            m_bNotGotID = true;
            m_bKeyDirty = false;
            m_bUnGetPresenterKeys = true;

            batteryLevel = 10;
            isBatteryLow = false;
            isBatteryCharge = false;
            isBatteryFull = true;

            curScene = (Scene)LocalConfig.GetLastScene();
            // A stored scene of 0 falls back to the spotlight scene.
            if (curScene == 0)
            {
                curScene = Scene.Spotlight;
            }

            curSpeed = (byte)LocalConfig.GetSpeedLevel();

            // A new Thread is a foreground thread by default, so the process keeps running until
            // Exit lets the loop end.
            Thread t = new Thread(UsbHidTask);
            t.Start();

            SpotInit();
        }

        public static void Exit()
        {
            // Only sets the flag; the thread sees it after its current wait, up to about 3 s
            // later.
            m_bTaskExit = true;
        }

        public static void Start()
        {
            // Sends one status report right away if a receiver is open, rather than waiting for
            // the device's next status.
            if (m_bDeviceInsert)
            {
                RequestStatus(m_bNotGotID, m_bKeyDirty, m_bUnGetPresenterKeys);
            }
        }

        public static bool IsDeviceInsert()
        {
            return m_bDeviceInsert;
        }

        public static bool IsDeviceOpen()
        {
            return m_bDeviceOpened;
        }

        public static bool IsLowBattery()
        {
            return isBatteryLow;
        }

        public static void SetSpeed(byte speed)
        {
            // Values above 100 are ignored, and the previous speed stays.
            if (speed <= 100)
            {
                curSpeed = speed;
            }
        }

        /// <summary>
        /// This setter and the two below change only local flags and post nothing; the next status
        /// report carries the self markup bit.
        /// </summary>
        public static void BlackScreenQuit()
        {
            m_bBlackScreen = false;
        }

        public static void SelfMarkupQuit()
        {
            m_bSelfMarkup = false;
        }

        public static void SelfMarkupEnter()
        {
            m_bSelfMarkup = true;
        }

        // 设置定时器(不加锁),本体内部调用
        private static bool SetAlarmNolock(bool enable, ulong start, uint secs)
        {
            // A start of 0 means now, and a duration of 0 forces the alarm off while still storing
            // the start and a 0 interval; the result is true on every path. Outside the report
            // handler, SetAlarm supplies the lock.
            if (start == 0)
            {
                start = StaticMethods.GetTimeStamp();
            }
            alarmStartTime = start;
            alarmInterval = secs;

            if (secs == 0)
            {
                enable = false;
            }

            isAlarmOpen = enable;
            if (isAlarmOpen)
            {
                DateTime start_time = StaticMethods.ConvertTimeStampToDateTime(start);
                Trace.WriteLine(string.Format("开启定时器. 开始时间: {0}. 时长: {1}",
                    start_time.ToString(), secs));
            }
            else
            {
                Trace.WriteLine("关闭定时器");
            }
            return true;
        }

        // 设置定时器
        // 参数一: 是否开启
        // 参数二: 开始时间
        // 参数三: 时长(单位: 秒)
        public static bool SetAlarm(bool enable, ulong start, uint secs)
        {
            lock (m_Mutex)
            {
                SetAlarmNolock(enable, start, secs);
            }
            return true;
        }
        // 获取定时器剩余时间
        public static uint GetAlaramResTime()
        {
            // Returns seconds, unlike alarmRestTime, which holds minutes; for example, start 1000,
            // interval 600 and now 1300 return 300.
            if (!isAlarmOpen)
            {
                return 0;
            }

            // 返回剩余时间
            ulong nowSecs = StaticMethods.GetTimeStamp();
            if (nowSecs >= alarmStartTime + alarmInterval)
            {
                return 0;
            }

            return (uint)(alarmInterval - (nowSecs - alarmStartTime));
        }
        // 获取定时器时长
        public static uint GetAlaramTime()
        {
            return alarmInterval;
        }

        // 从设置中获取闹铃信息
        public static void InitAlarm()
        {
            // A saved alarm is restored only when its start is not in the future and fewer than
            // duration seconds have passed; for example, start 1000 and duration 600 restore at
            // 1599 but switch off at 1600.
            if (LocalConfig.GetTimerEnable(true))
            {
                uint duration = (uint)LocalConfig.GetTimerDuration();
                ulong start = LocalConfig.GetTimerStart();
                ulong now = StaticMethods.GetTimeStamp();

                if (now >= start)
                {
                    if (now - start < duration)
                    {
                        SetAlarmNolock(true, start, duration);
                        return;
                    }
                }
            }

            SetAlarmNolock(false, 0, 0);
        }

        public static void SetSelfDefinedKey()
        {
            // The next status reply sets bit 4 so the device re-syncs its keys; double-click laser
            // mode also pins the scene to laser.
            m_bKeyDirty = true;

            if (LocalConfig.GetDigiLaserKeyDClickFunc())
            {
                m_bSceneOnlyLaser = true;
                curScene = Scene.Laser;
            }
            else
            {
                m_bSceneOnlyLaser = false;
            }
        }

        public static string GetDeviceId()
        {
            return DeviceId.ToString();
        }

        // 是否只支持光点版本 
        // 0x40-0x5F 只支持光点
        public static bool IsOnlyDotVersion()
        {
            if ((FirmwareVersion >= 0x40) && (FirmwareVersion < 0x60))
            {
                return true;
            }
            return false;
        }

        // 是否需要支持光点的位置反馈
        public static bool IsSpotPositionEnable()
        {
            // Returns true unconditionally, so SpotPosition reports the tracked spot rather than
            // the cursor.
            return true;                  
        }

        /// <summary>
        /// Unlike SelfMarkupQuit, this also posts the leave notification.
        /// </summary>
        public static void QuitSelfMarkupWindow()
        {
            Trace.WriteLine("退出全时标注模式");
            m_bSelfMarkup = false;
            NotifyMessage(HidMessage.SELFMARKUP, 0, 0);
        }

        /// <summary>
        /// Low battery is suppressed while charging. The 1-10 level is halved with odd values
        /// rounded up, giving 1-5; for example, 7 gives 4 and 10 gives 5.
        /// </summary>
        public static uint GetBatteryStatus(out int charge, out bool lowbat)
        {
            charge = 0;                      // 0-未充电 1-充电中 2-充电已完成
            if (isBatteryCharge)
            {
                charge = isBatteryFull ? 2 : 1;
            }
            lowbat = isBatteryLow;           // 电池低
            if (charge > 0)
            {
                lowbat = false;
            }

            // 奇数电量向上取整
            if ((batteryLevel & 1) != 0)
            {
                return (uint)(batteryLevel / 2 + 1);
            }
            return (uint)(batteryLevel / 2);
        }

        // 退出场景(外部调用)
        public static void SceneClose(bool blackScreen)
        {
            // Clears only one flag, black screen when blackScreen is true and the scene otherwise,
            // and posts nothing.
            if (blackScreen)
            {
                m_bBlackScreen = false;
            }
            else
            {
                m_bSceneOpen = false;
            }
        }

        #endregion

        #region 光点
        /// <summary>
        /// spotScreenRects stays null until SpotReset, so SpotUpdate skips multi-screen handling
        /// until then.
        /// </summary>
        private static void SpotInit()
        {
            spotCurrent = new Point(0, 0);
            spotPrevious = new Point(0, 0);
            spotFactor = 1.0;
            spotScreenRect = Rect.Empty;
        }

        // 约束点在矩形内部
        private static double PointRestrain(ref Point pt, Rect border, double max)
        {
            if (border.Contains(pt))
            {
                return 0;
            }

            if (pt.X >= border.X && pt.X < border.Right)
            {
                double dist = 0;
                if (pt.Y < border.Y)
                {
                    dist = border.Y - pt.Y;
                    pt.Y = border.Y;
                }
                else if (pt.Y > border.Bottom)
                {
                    dist = pt.Y - border.Bottom;
                    pt.Y = border.Bottom;
                }
                if (dist <= max)
                {
                    return dist;
                }
            }
            else if (pt.Y >= border.Y && pt.Y < border.Bottom)
            {
                double dist = 0;
                if (pt.X < border.X)
                {
                    dist = border.X - pt.X;
                    pt.X = border.X;
                }
                else if (pt.X > border.Right)
                {
                    dist = pt.X - border.Right;
                    pt.X = border.Right;
                }
                if (dist <= max)
                {
                    return dist;
                }
            }
            else
            {
                double dist = 0;
                if (pt.X < border.X)
                {
                    if (pt.Y < border.Y)
                    {
                        dist = Math.Sqrt((pt.X - border.X) * (pt.X - border.X) + (pt.Y - border.Y) * (pt.Y - border.Y));
                        pt = border.TopLeft;
                    }
                    else
                    {
                        dist = Math.Sqrt((pt.X - border.X) * (pt.X - border.X) + (pt.Y - border.Bottom) * (pt.Y - border.Bottom));
                        pt = border.BottomLeft;
                    }
                }
                else if (pt.X >= border.Right)
                {
                    if (pt.Y < border.Y)
                    {
                        dist = Math.Sqrt((pt.X - border.Right) * (pt.X - border.Right) + (pt.Y - border.Y) * (pt.Y - border.Y));
                        pt = border.TopRight;
                    }
                    else
                    {
                        dist = Math.Sqrt((pt.X - border.Right) * (pt.X - border.Right) + (pt.Y - border.Bottom) * (pt.Y - border.Bottom));
                        pt = border.BottomRight;
                    }
                }
                if (dist <= max)
                {
                    return dist;
                }
            }
            return Double.PositiveInfinity;
        }

        // 查找当前点处于其它屏幕
        private static Rect FindScreen(int pollx, int polly)
        {
            // Probes outward from the current spot in fixed steps while the probe stays in
            // spotScreenRect and returns the first listed screen containing it, or Rect.Empty.
            // Callers always pass one nonzero step, so the probe always leaves the bounding rect.
            Point search = spotCurrent;
            while (true)
            {
                search.X += pollx;
                search.Y += polly;
                if (!spotScreenRect.Contains(search))
                {
                    break;
                }
                foreach (Rect screen in spotScreenRects)
                {
                    if (screen.Contains(search))
                    {
                        return screen;
                    }
                }
            }
            return Rect.Empty;
        }

        // 约束当前点
        private static void RestrainSpotCurrent(Rect rect)
        {
            // Clamps each axis separately, with the right and bottom edges included.
            if (spotCurrent.X < rect.X)
            {
                spotCurrent.X = rect.X;
            }
            else if (spotCurrent.X > rect.X + rect.Width)
            {
                spotCurrent.X = rect.X + rect.Width;
            }
            if (spotCurrent.Y < rect.Y)
            {
                spotCurrent.Y = rect.Y;
            }
            else if (spotCurrent.Y > rect.Y + rect.Height)
            {
                spotCurrent.Y = rect.Y + rect.Height;
            }
        }

        // 光点更新(垂直/水平两屏)
        private static bool SpotUpdateUniform(int movx, int movy, uint ctrlmode)
        {
            // Path for more than two screens. Relative mode divides the movement by spotFactor and
            // truncates to int, so movx 5 with factor 2 adds 2.
            spotPrevious = spotCurrent;

            if (ctrlmode == 0)
            {
                spotCurrent.X += (int)(movx / spotFactor);
                spotCurrent.Y += (int)(movy / spotFactor);
            }
            else
            {
                // 坐标反馈模式
                double factor = 0;
                // Absolute mode converts the cursor to 96-DPI units; at 144 DPI, a cursor X of
                // 1500 becomes 1000.
                using (System.Drawing.Graphics graphics =
                       System.Drawing.Graphics.FromHwnd(System.IntPtr.Zero))
                {
                    factor = 96.0 / graphics.DpiX;
                }

                NativeMethods.POINT curpos;
                NativeMethods.GetCursorPos(out curpos);
                spotCurrent.X = curpos.X * factor;
                spotCurrent.Y = curpos.Y * factor;
            }
            RestrainSpotCurrent(spotScreenRect);

            IntersectionSide iSide = IntersectionSide.None;
            Rect iRect = Rect.Empty;             //交点区域矩形

            // 求出交点
            if (spotScreenRects != null)
            {
                // A spot inside any screen ends the update; otherwise the screen that held the
                // previous spot supplies the side that was crossed.
                if (spotScreenRects.Count > 1)
                {
                    foreach (Rect screen in spotScreenRects)
                    {
                        if (screen.Contains(spotCurrent))
                        {
                            return false;    // 未处于屏幕之外
                        }
                        else if (screen.Contains(spotPrevious))
                        {
                            iRect = screen;   // 交点区域矩形
                            iSide = StaticMethods.GetIntersection(spotPrevious, spotCurrent, screen);
                        }
                    }
                }
            }

            // Crossing a left or right edge searches for the next screen 400 units at a time and
            // lands movx inside its near edge. With no movement, or no screen found, the spot is
            // clamped back into the screen it left.
            if (iSide == IntersectionSide.Left || iSide == IntersectionSide.Right)
            {
                if (movx == 0)
                {
                    RestrainSpotCurrent(iRect);
                    return false;
                }

                Rect rect = FindScreen((movx > 0) ? (400) : (-400), 0);
                if (rect.IsEmpty)
                {
                    RestrainSpotCurrent(iRect);
                    return false;
                }

                if (movx > 0)
                {
                    spotCurrent.X = rect.X + movx;
                }
                else
                {
                    spotCurrent.X = rect.Right + movx;
                }
                return false;
            }
            else if (iSide == IntersectionSide.Top || iSide == IntersectionSide.Buttom)
            {
                if (movy == 0)
                {
                    RestrainSpotCurrent(iRect);
                    return false;
                }

                Rect rect = FindScreen(0, (movy > 0) ? (400) : (-400));
                if (rect.IsEmpty)
                {
                    RestrainSpotCurrent(iRect);
                    return false;
                }

                if (movy > 0)
                {
                    spotCurrent.Y = rect.Y + movy;
                }
                else
                {
                    spotCurrent.Y = rect.Bottom + movy;
                }
                return false;
            }
            // Reached when no crossing side was found, which includes layouts with one screen or
            // none.
            return true;
        }

        // 光点更新(依次拼接方式)
        private static bool SpotUpdate(int movx, int movy, uint ctrlmode)
        {
            // Layouts with at most two screens are handled here: movement is scaled by spotFactor,
            // clamped to the bounding rect, then pulled onto the nearest screen if it lies in a
            // gap.
            if (spotScreenRects != null)
            {
                if (spotScreenRects.Count > 2)
                {
                    return SpotUpdateUniform(movx, movy, ctrlmode);
                }
            }

            bool isindicate = false;
            // The scaled step length caps how far a point may be pulled onto a screen; for
            // example, movement (3,4) with factor 2 gives 10.
            double dist = Math.Sqrt(movx * movx + movy * movy) * spotFactor;

            if (ctrlmode == 0)
            {
                spotCurrent.X += movx * spotFactor;
                spotCurrent.Y += movy * spotFactor;
            }
            else
            {
                // 坐标反馈模式
                double factor = 0;
                using (System.Drawing.Graphics graphics =
                       System.Drawing.Graphics.FromHwnd(System.IntPtr.Zero))
                {
                    factor = 96.0 / graphics.DpiX;
                }

                NativeMethods.POINT curpos;
                NativeMethods.GetCursorPos(out curpos);
                spotCurrent.X = curpos.X * factor;
                spotCurrent.Y = curpos.Y * factor;
            }

            // 约束点在主屏内部
            if (spotCurrent.X < spotScreenRect.X)
            {
                spotCurrent.X = spotScreenRect.X;
            }
            else if (spotCurrent.X > spotScreenRect.X + spotScreenRect.Width)
            {
                spotCurrent.X = spotScreenRect.X + spotScreenRect.Width;
            }
            if (spotCurrent.Y < spotScreenRect.Y)
            {
                spotCurrent.Y = spotScreenRect.Y;
            }
            else if (spotCurrent.Y > spotScreenRect.Y + spotScreenRect.Height)
            {
                spotCurrent.Y = spotScreenRect.Y + spotScreenRect.Height;
            }

            // 约束点在多屏区域内
            if (spotScreenRects != null)
            {
                if (spotScreenRects.Count > 1)
                {
                    // A point inside any screen is left as is. Otherwise the nearest projection
                    // within dist wins, and if no screen is that close, minpt stays the unpulled
                    // point.
                    double mindist = Double.PositiveInfinity;
                    Point minpt = new Point(spotCurrent.X, spotCurrent.Y);
                    foreach (Rect screen in spotScreenRects)
                    {
                        Point restrainpt = new Point(spotCurrent.X, spotCurrent.Y);      // 约束结果
                        double restraindist = PointRestrain(ref restrainpt, screen, dist);                     // 计算变化距离
                        if(restraindist == 0)
                        {
                            return isindicate;
                        }
                        else if (restraindist < mindist)
                        {
                            mindist = restraindist;
                            minpt = restrainpt;
                        }
                    }
                    spotCurrent = minpt;
                }
            }
            return isindicate;
        }

        // 设置参数
        public static void SpotReset(Rect screen, List<Rect> rects, Point point, double factor)
        {
            // The list is stored by reference, so later changes to it by the caller affect spot
            // updates.
            spotScreenRect = screen;
            spotScreenRects = rects;
            spotCurrent = spotPrevious = point;
            spotFactor = factor;
        }

        // 获取光点位置
        public static Point SpotPosition(ref double factor)
        {
            // 垂直/水平两屏
            if (spotScreenRects != null)
            {
                // In the multi-screen path, the position is multiplied by spotFactor and factor is
                // set to 1; otherwise the raw position is returned and spotFactor goes out through
                // factor.
                if (spotScreenRects.Count > 2)
                {
                    factor = 1.0;
                    if (IsSpotPositionEnable())
                    {
                        return new Point(spotCurrent.X * spotFactor, spotCurrent.Y * spotFactor);
                    }
                    else
                    {
                        NativeMethods.POINT curpos;
                        NativeMethods.GetCursorPos(out curpos);
                        return new Point(curpos.X / spotFactor, curpos.Y / spotFactor);
                    }
                }
            }

            // 依次拼接屏
            factor = spotFactor;
            if (IsSpotPositionEnable())
            {
                return new Point(spotCurrent.X, spotCurrent.Y);
            }
            else
            {
                NativeMethods.POINT curpos;
                NativeMethods.GetCursorPos(out curpos);
                return new Point(curpos.X, curpos.Y);
            }
        }
        #endregion

        #region 内部方法
        // 根据场景编号设置场景
        private static void SetCurScene(byte scene)
        {
            // Codes 1-3 map to spotlight, magnifier and laser; any other code leaves the scene
            // unchanged.
            switch (scene)
            {
                case 1:
                    curScene = Scene.Spotlight;
                    break;
                case 2:
                    curScene = Scene.Magnifier;
                    break;
                case 3:
                    curScene = Scene.Laser;
                    break;
                default:
                    break;
            }
        }

        // 获取下一个场景
        private static Scene GetNextScene(Scene curscene)
        {
            // Cycles spotlight, magnifier, laser, skipping scenes whose enable bit is clear; if
            // neither other scene is enabled, the scene stays. Any scene other than the first two
            // is treated as laser. For example, from magnifier with laser disabled and spotlight
            // enabled, the result is spotlight, and it is saved as the last scene.
            uint senables = LocalConfig.GetScenesEnable();
            if (curscene == Scene.Spotlight)
            {
                if ((senables & SceneEnabledBit.SCENEENABLE_MAGNIFIER_MASK) == SceneEnabledBit.SCENEENABLE_MAGNIFIER_MASK)
                {
                    curscene = Scene.Magnifier;
                }
                else if ((senables & SceneEnabledBit.SCENEENABLE_DIGITALLASER_MASK) == SceneEnabledBit.SCENEENABLE_DIGITALLASER_MASK)
                {
                    curscene = Scene.Laser;
                }
            }
            else if (curscene == Scene.Magnifier)
            {
                if ((senables & SceneEnabledBit.SCENEENABLE_DIGITALLASER_MASK) == SceneEnabledBit.SCENEENABLE_DIGITALLASER_MASK)
                {
                    curscene = Scene.Laser;
                }
                else if ((senables & SceneEnabledBit.SCENEENABLE_SPOTLIGHT_MASK) == SceneEnabledBit.SCENEENABLE_SPOTLIGHT_MASK)
                {
                    curscene = Scene.Spotlight;
                }
            }
            else
            {
                if ((senables & SceneEnabledBit.SCENEENABLE_SPOTLIGHT_MASK) == SceneEnabledBit.SCENEENABLE_SPOTLIGHT_MASK)
                {
                    curscene = Scene.Spotlight;
                }
                else if ((senables & SceneEnabledBit.SCENEENABLE_MAGNIFIER_MASK) == SceneEnabledBit.SCENEENABLE_MAGNIFIER_MASK)
                {
                    curscene = Scene.Magnifier;
                }
            }
            LocalConfig.SetLastScene((uint)curscene);
            return curscene;
        }
        #endregion
    }
}
