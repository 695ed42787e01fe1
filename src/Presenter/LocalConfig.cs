using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Presenter.Model;

namespace Presenter
{
    // 本地设置: 全部保存在注册表 HKEY_CURRENT_USER\Software\Presenter 下, 未保存的值取默认值
    // 注意: 这里不能有 WPF/WinForms 类型的静态字段, 普通的读写在没有 WPF 的环境 (Mono) 下也能运行
    public static class LocalConfig
    {
        private const string KeyPath = @"Software\Presenter";

        #region 常量

        // 光圈直径范围 (主屏幕短边的比例)
        public const double HOLLOW_MIN = 0.05;
        public const double HOLLOW_MAX = 0.75;
        // 光圈缩放一步 (缩放等级 0-100)
        public const uint HOLLOW_STEP = 10;

        // 聚光灯遮罩的不透明度范围 (灰度 0 对应 ALPHA_MIN, 100 对应 ALPHA_MAX)
        public const double ALPHA_MIN = 0.1;
        public const double ALPHA_MAX = 0.9;

        // 激光点相对光圈的大小, 激光点的最小直径
        public const double LASER_ZOOM = 0.25;
        public const double LASER_THINKNESS = 10;

        #endregion

        #region 注册表读写

        public static void Init()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
                {
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("创建设置注册表项失败: " + e.Message);
            }
        }

        public static void ClearMyRegisters()
        {
            try
            {
                Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
            }
            catch (Exception e)
            {
                Trace.WriteLine("删除设置注册表项失败: " + e.Message);
            }
            qrLogoImage = null;
            qrLogoImageUrl = null;
        }

        private static object ReadValue(string name)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
                {
                    return (key == null) ? null : key.GetValue(name);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("读取设置 {0} 失败: {1}", name, e.Message));
                return null;
            }
        }

        private static void WriteValue(string name, object value, RegistryValueKind kind)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
                {
                    key.SetValue(name, value, kind);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("保存设置 {0} 失败: {1}", name, e.Message));
            }
        }

        private static uint ReadUInt(string name, uint defaultValue)
        {
            object value = ReadValue(name);
            if (value is int)
            {
                return unchecked((uint)(int)value);
            }
            return defaultValue;
        }

        private static void WriteUInt(string name, uint value)
        {
            WriteValue(name, unchecked((int)value), RegistryValueKind.DWord);
        }

        private static ulong ReadULong(string name, ulong defaultValue)
        {
            object value = ReadValue(name);
            if (value is long)
            {
                return unchecked((ulong)(long)value);
            }
            return defaultValue;
        }

        private static void WriteULong(string name, ulong value)
        {
            WriteValue(name, unchecked((long)value), RegistryValueKind.QWord);
        }

        private static bool ReadBool(string name, bool defaultValue)
        {
            return ReadUInt(name, defaultValue ? 1u : 0u) != 0;
        }

        private static void WriteBool(string name, bool value)
        {
            WriteUInt(name, value ? 1u : 0u);
        }

        private static string ReadString(string name, string defaultValue)
        {
            string value = ReadValue(name) as string;
            return value ?? defaultValue;
        }

        private static void WriteString(string name, string value)
        {
            WriteValue(name, value ?? "", RegistryValueKind.String);
        }

        #endregion

        #region 程序

        public static bool GetFirstLaunch()
        {
            return ReadBool("FirstLaunch", true);
        }

        public static void SetFirstLaunch(bool value)
        {
            WriteBool("FirstLaunch", value);
        }

        public static bool GetFirstConnect()
        {
            return ReadBool("FirstConnect", true);
        }

        public static void SetFirstConnect(bool value)
        {
            WriteBool("FirstConnect", value);
        }

        public static bool GetFirstMicopen()
        {
            return ReadBool("FirstMicopen", true);
        }

        public static void SetFirstMicopen(bool value)
        {
            WriteBool("FirstMicopen", value);
        }

        public static bool GetAutoStart()
        {
            return ReadBool("AutoStart", true);
        }

        public static void SetAutoStart(bool value)
        {
            WriteBool("AutoStart", value);
        }

        // USB接收器插入时自动启动
        public static bool GetDeviceInsertAutoStart()
        {
            return ReadBool("DeviceInsertAutoStart", true);
        }

        public static void SetDeviceInsertAutoStart(bool value)
        {
            WriteBool("DeviceInsertAutoStart", value);
        }

        // 上次授权检查的时间 (2020-03-25 10:30:00 起的秒数)
        public static uint GetCheckAutorTimeSpace()
        {
            return ReadUInt("CheckAutorTimeSpace", 0);
        }

        public static void SetCheckAutorTimeSpace(uint value)
        {
            WriteUInt("CheckAutorTimeSpace", value);
        }

        public static void SetDeviceId(string value)
        {
            WriteString("DeviceId", value);
        }

        #endregion

        #region 场景

        // 聚光灯灰度 0-100
        public static uint GetGrayLevel()
        {
            return ReadUInt("GrayLevel", 50);
        }

        public static void SetGrayLevel(uint value)
        {
            WriteUInt("GrayLevel", value);
        }

        // 缩放等级 0-100
        public static uint GetScaleLevelSpotlight()
        {
            return ReadUInt("ScaleLevelSpotlight", 50);
        }

        public static void SetScaleLevelSpotlight(uint value)
        {
            WriteUInt("ScaleLevelSpotlight", value);
        }

        public static uint GetScaleLevelMagnifier()
        {
            return ReadUInt("ScaleLevelMagnifier", 50);
        }

        public static void SetScaleLevelMagnifier(uint value)
        {
            WriteUInt("ScaleLevelMagnifier", value);
        }

        public static uint GetScaleLevelLaser()
        {
            return ReadUInt("ScaleLevelLaser", 50);
        }

        public static void SetScaleLevelLaser(uint value)
        {
            WriteUInt("ScaleLevelLaser", value);
        }

        // 放大倍数 (百分比): 200, 300, 400, 500
        public static uint GetMaginification()
        {
            return ReadUInt("Magnification", 200);
        }

        public static void SetMaginification(uint value)
        {
            WriteUInt("Magnification", value);
        }

        public static bool GetCursorShow()
        {
            return ReadBool("CursorShow", false);
        }

        public static void SetCursorShow(bool value)
        {
            WriteBool("CursorShow", value);
        }

        // 开启的场景 (SceneEnabledBit.SCENEENABLE_*_MASK)
        public static uint GetScenesEnable()
        {
            return ReadUInt("ScenesEnable", SceneEnabledBit.SCENEENABLE_SPOTLIGHT_MASK | SceneEnabledBit.SCENEENABLE_MAGNIFIER_MASK | SceneEnabledBit.SCENEENABLE_DIGITALLASER_MASK);
        }

        public static void SetScenesEnable(uint value)
        {
            WriteUInt("ScenesEnable", value);
        }

        // 上次的场景 (Scene)
        public static uint GetLastScene()
        {
            return ReadUInt("LastScene", (uint)Scene.Spotlight);
        }

        public static void SetLastScene(uint value)
        {
            WriteUInt("LastScene", value);
        }

        // 数字激光控制方式 (DIGITALLASER_CTRL_MODE): 0 手势, 1 触控
        public static uint GetDigitalLaserControlMode()
        {
            return ReadUInt("DigitalLaserControlMode", (uint)DIGITALLASER_CTRL_MODE.DIGITALLASER_CTRL_TOUCH);
        }

        public static void SetDigitalLaserControlMode(uint value)
        {
            WriteUInt("DigitalLaserControlMode", value);
        }

        // 幻灯片速率 1-10
        public static uint GetSpeedLevel()
        {
            return ReadUInt("SpeedLevel", 5);
        }

        public static void SetSpeedLevel(uint value)
        {
            WriteUInt("SpeedLevel", value);
        }

        // 长按向下键黑屏 (否则在 PowerPoint 中发送 B 键)
        public static bool GetPgndPressBlackscreen()
        {
            return ReadBool("PgdnPressBlackscreen", true);
        }

        public static bool GetLossPrevention()
        {
            return ReadBool("LossPrevention", true);
        }

        public static void SetLossPrevent(bool value)
        {
            WriteBool("LossPrevention", value);
        }

        #endregion

        #region 颜色

        // 激光颜色 0-255 (色相)
        public static uint GetLaserColor()
        {
            return ReadUInt("LaserColor", 0);
        }

        public static void SetLaserColor(uint value)
        {
            WriteUInt("LaserColor", value);
        }

        public static Color GetLaserNSColor()
        {
            return GetLaserNSColor(GetLaserColor());
        }

        // 颜色值 0-255 对应色相 0-360 度 (饱和度, 亮度最高)
        public static Color GetLaserNSColor(uint value)
        {
            double hue = (value % 256) * 360.0 / 256.0;
            int sector = (int)(hue / 60);
            byte rise = (byte)Math.Round(255 * (hue / 60 - sector));
            byte fall = (byte)(255 - rise);
            switch (sector)
            {
                case 0:
                    return Color.FromRgb(255, rise, 0);
                case 1:
                    return Color.FromRgb(fall, 255, 0);
                case 2:
                    return Color.FromRgb(0, 255, rise);
                case 3:
                    return Color.FromRgb(0, fall, 255);
                case 4:
                    return Color.FromRgb(rise, 0, 255);
                default:
                    return Color.FromRgb(255, 0, fall);
            }
        }

        // 激光点外圈: 激光颜色的反色
        public static Color GetLaserColorReverse()
        {
            Color color = GetLaserNSColor();
            return Color.FromRgb((byte)(255 - color.R), (byte)(255 - color.G), (byte)(255 - color.B));
        }

        // 标注画笔颜色 (ARGB)
        public static uint GetDrawingColor()
        {
            return ReadUInt("DrawingColor", 0xFFFF0000);
        }

        public static void SetDrawingColor(uint value)
        {
            WriteUInt("DrawingColor", value);
        }

        public static string GetDrawingSavePath()
        {
            return ReadString("DrawingSavePath", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
        }

        public static void SetDrawingSavePath(string value)
        {
            WriteString("DrawingSavePath", value);
        }

        #endregion

        #region 定时器

        // checkExpired 为 true 时, 已到时的定时器 (开始时间 + 时长 <= 现在) 视为未开启
        public static bool GetTimerEnable(bool checkExpired)
        {
            bool enable = ReadBool("TimerEnable", false);
            if (enable && checkExpired)
            {
                enable = StaticMethods.GetTimeStamp() < GetTimerStart() + GetTimerDuration();
            }
            return enable;
        }

        public static void SetTimerEnable(bool value)
        {
            WriteBool("TimerEnable", value);
        }

        // 时长 (秒)
        public static ulong GetTimerDuration()
        {
            return ReadULong("TimerDuration", 10 * 60);
        }

        public static void SetTimerDuration(ulong value)
        {
            WriteULong("TimerDuration", value);
        }

        // 开始时间 (Unix 秒)
        public static ulong GetTimerStart()
        {
            return ReadULong("TimerStart", 0);
        }

        public static void SetTimerStart(ulong value)
        {
            WriteULong("TimerStart", value);
        }

        public static bool GetFloatTimerEnable()
        {
            return ReadBool("FloatTimerEnable", false);
        }

        public static void SetFloatTimerEnable(bool value)
        {
            WriteBool("FloatTimerEnable", value);
        }

        #endregion

        #region 音频

        // 扩音模式 (Audio_Wave.AUDIO_MODE)
        public static uint GetAudioMode()
        {
            return ReadUInt("AudioMode", (uint)Audio_Wave.AUDIO_MODE.SOFT_SELFDEF_MICDATA);
        }

        public static void SetAudioMode(uint value)
        {
            WriteUInt("AudioMode", value);
        }

        // 录音缓冲 (毫秒)
        public static uint GetRecordLatency()
        {
            return ReadUInt("RecordLatency", 10);
        }

        public static void SetRecordLatency(uint value)
        {
            WriteUInt("RecordLatency", value);
        }

        // 播放延迟 (毫秒)
        public static uint GetPlayLatency()
        {
            return ReadUInt("PlayLatency", 100);
        }

        public static void SetPlayLatency(uint value)
        {
            WriteUInt("PlayLatency", value);
        }

        // 音量放大 (百分比)
        public static uint GetVoiceEnlargeVal()
        {
            return ReadUInt("VoiceEnlargeVal", 100);
        }

        public static void SetVoiceEnlargeVal(uint value)
        {
            WriteUInt("VoiceEnlargeVal", value);
        }

        public static uint GetAECDelayTime()
        {
            return ReadUInt("AECDelayTime", 10);
        }

        public static void SetAECDelayTime(uint value)
        {
            WriteUInt("AECDelayTime", value);
        }

        public static bool GetMicDenoiseEnabled()
        {
            return ReadBool("MicDenoiseEnabled", true);
        }

        public static void SetMicDenoiseEnabled(bool value)
        {
            WriteBool("MicDenoiseEnabled", value);
        }

        public static bool GetMicAECEnabled()
        {
            return ReadBool("MicAECEnabled", true);
        }

        public static void SetMicAECEnabled(bool value)
        {
            WriteBool("MicAECEnabled", value);
        }

        public static bool GetMicSyncEnabled()
        {
            return ReadBool("MicSyncEnabled", true);
        }

        public static void SetMicSyncEnabled(bool value)
        {
            WriteBool("MicSyncEnabled", value);
        }

        public static bool GetMicVADEnabled()
        {
            return ReadBool("MicVADEnabled", false);
        }

        public static void SetMicVADEnabled(bool value)
        {
            WriteBool("MicVADEnabled", value);
        }

        // 扬声器名称, 空为未选择
        public static string GetSelectedSpkName()
        {
            return ReadString("SelectedSpkName", "");
        }

        public static void SetSelectedSpkName(string value)
        {
            WriteString("SelectedSpkName", value);
        }

        #endregion

        #region 二维码分享

        // 分享本地文件 (上传到云端) 或在线资料
        public static bool GetLocalSourceEnable()
        {
            return ReadBool("LocalSourceEnable", true);
        }

        public static void SetLocalSourceEnable(bool value)
        {
            WriteBool("LocalSourceEnable", value);
        }

        // 本地文件路径
        public static string GetQrLocalSource()
        {
            return ReadString("QrLocalSource", "");
        }

        public static void SetQrLocalSource(string value)
        {
            WriteString("QrLocalSource", value);
        }

        // 当前分享来源的地址
        public static string GetQrUrl()
        {
            return GetQrUrl(GetLocalSourceEnable());
        }

        public static string GetQrUrl(bool local)
        {
            return ReadString(local ? "QrLocalUrl" : "QrOnlineUrl", "");
        }

        // 设置当前分享来源的地址
        public static void SetQrUrl(string value)
        {
            SetQrUrl(GetLocalSourceEnable(), value);
        }

        public static void SetQrUrl(bool local, string value)
        {
            WriteString(local ? "QrLocalUrl" : "QrOnlineUrl", value);
        }

        // 当前分享来源的密码; 在线资料未勾选密码时为空
        public static string GetQrPassword()
        {
            if (GetLocalSourceEnable())
            {
                return GetQrPassword(true);
            }
            return GetOnlinePasswordEnabled() ? GetQrPassword(false) : "";
        }

        public static string GetQrPassword(bool local)
        {
            return ReadString(local ? "QrLocalPassword" : "QrOnlinePassword", "");
        }

        // 在线资料的密码 (在线密码输入框)
        public static void SetQrPassword(string value)
        {
            SetQrPassword(false, value);
        }

        public static void SetQrPassword(bool local, string value)
        {
            WriteString(local ? "QrLocalPassword" : "QrOnlinePassword", value);
        }

        public static bool GetOnlinePasswordEnabled()
        {
            return ReadBool("OnlinePasswordEnabled", false);
        }

        public static void SetOnlinePasswordEnabled(bool value)
        {
            WriteBool("OnlinePasswordEnabled", value);
        }

        // 二维码显示方式: 0 黑屏时显示, 1 不显示
        public static uint GetQrMode()
        {
            return ReadUInt("QrMode", 0);
        }

        public static void SetQrMode(uint value)
        {
            WriteUInt("QrMode", value);
        }

        // 云端文件的过期时间 (Unix 秒)
        public static void SetQrExpired(ulong value)
        {
            WriteULong("QrExpired", value);
        }

        // 二维码中间图标的地址 (云端应答的 Logo)
        public static void SetQrLogo(string value)
        {
            WriteString("QrLogo", value);
            qrLogoImage = null;
            qrLogoImageUrl = null;
        }

        // 图标按地址异步下载 (下载完成前是 1x1 的占位图); 没有图标时为 null
        // 缓存为 object, 静态字段不引用 WPF 类型
        private static object qrLogoImage;
        private static string qrLogoImageUrl;

        public static BitmapSource GetQrLogoImage()
        {
            string url = ReadString("QrLogo", "");
            if (url.Length == 0)
            {
                return null;
            }

            if (qrLogoImage == null || qrLogoImageUrl != url)
            {
                try
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = new Uri(url, UriKind.Absolute);
                    image.EndInit();
                    qrLogoImage = image;
                    qrLogoImageUrl = url;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("二维码图标加载失败: " + e.Message);
                    return null;
                }
            }
            return (BitmapSource)qrLogoImage;
        }

        #endregion

        #region 按键

        // 数字激光键: false 切换场景, true 激光笔
        public static bool GetDigiLaserKeyFunc()
        {
            return ReadBool("DigiLaserKeyFunc", false);
        }

        public static void SetDigiLaserKeyFunc(bool value)
        {
            WriteBool("DigiLaserKeyFunc", value);
        }

        // 数字激光键双击: false 切换场景, true 鼠标左键
        public static bool GetDigiLaserKeyDClickFunc()
        {
            return ReadBool("DigiLaserKeyDClickFunc", false);
        }

        public static void SetDigiLaserKeyDClickFunc(bool value)
        {
            WriteBool("DigiLaserKeyDClickFunc", value);
        }

        // 上下键功能 0-3: 翻页, 上下, 左右, 上下曲目
        public static int GetKeyUpDownFunc()
        {
            return (int)ReadUInt("KeyUpDownFunc", 0);
        }

        public static void SetKeyUpDownFunc(int value)
        {
            WriteUInt("KeyUpDownFunc", (uint)value);
        }

        // 向下键单击 (0) / 长按 (1) 的功能名称
        public static string GetShutcut(int shutcut)
        {
            return ReadString("Shutcut" + shutcut, "SelfMarkup");
        }

        public static void SetShutcut(int shutcut, string name)
        {
            WriteString("Shutcut" + shutcut, name);
        }

        // 自定义组合键文本, 如 "Ctrl+Shift+F5"; "None" 为未设置
        public static void SetCustomKey(int shutcut, HotKey key)
        {
            WriteString("CustomKey" + shutcut, key.Value);
        }

        private static string GetCustomKey(int shutcut)
        {
            return ReadString("CustomKey" + shutcut, "None");
        }

        // 带扩音器的产品: H100, H103, H106, H108, H90/H90S, H91
        private static bool HasMegaphone(uint productType)
        {
            switch (productType)
            {
                case 0x00:
                case 0x03:
                case 0x06:
                case 0x08:
                case 90:
                case 0x5B:
                    return true;
                default:
                    return false;
            }
        }

        // 向下键单击 (0) / 长按 (1) 可选的功能; param = 固件版本 << 8 | 产品型号
        // MegaphoneSwitch 需固件 0xC0 以上 (由界面禁用)
        public static List<HotKey> GetHotKeys(int shutcut, uint param)
        {
            List<HotKey> keys = new List<HotKey>();
            keys.Add(new HotKey("SelfMarkup", ""));
            keys.Add(new HotKey("PPTMarkup", ""));
            keys.Add(new HotKey("Customized", GetCustomKey(shutcut)));
            if (HasMegaphone(param & 0x7F))
            {
                keys.Add(new HotKey("MegaphoneSwitch", ""));
            }
            keys.Add(new HotKey("None", ""));
            return keys;
        }

        // 键值报告 (UsbHid.ReplyKeyValue 复制到输出缓冲 buf[1..5]; buf[6], buf[7] 由 OutputReport 填写密钥和校验):
        //   [0] bit0-1 单击类型, bit2-3 长按类型 (UsbHid 再加 bit4 数字激光键, bit5 双击, bit6-7 上下键功能)
        //   [1] 单击修饰键, [2] 单击键码, [3] 长按修饰键, [4] 长按键码
        // 设备回报 (CMD_IN_KEYVAL): report[2] 同 [0], report[3] 上下键功能, report[4] 密钥, report[5..8] 同 [1..4];
        //   UsbHid 整理为 {单击类型, 修饰键, 键码, 长按类型, 修饰键, 键码, 0, 0} 交给 SetCutomerKeyval
        // 类型: 0 SelfMarkup, 1 PPTMarkup, 2 键盘键 (Customized; None 为无修饰键无键码), 3 MegaphoneSwitch
        // 修饰键: Ctrl 0x01, Shift 0x02, Alt 0x04, Win 0x08; 键码为 HID 键盘用法码
        private const byte KEYTYPE_SELFMARKUP = 0;
        private const byte KEYTYPE_PPTMARKUP = 1;
        private const byte KEYTYPE_KEYBOARD = 2;
        private const byte KEYTYPE_MEGAPHONE = 3;

        // shutcut: 0 单击, 1 长按, 2 两者
        public static byte[] GetHotkeyConfiguration(int shutcut, uint param)
        {
            byte[] config = new byte[5];
            for (int slot = 0; slot < 2; slot++)
            {
                if (shutcut != slot && shutcut != 2)
                {
                    continue;
                }

                // 与界面相同: 不在产品列表中的功能按 SelfMarkup
                string name = GetShutcut(slot);
                if (!GetHotKeys(slot, param).Exists(k => k.Name == name))
                {
                    name = "SelfMarkup";
                }

                byte type = KEYTYPE_SELFMARKUP;
                byte modifier = 0;
                byte usage = 0;
                switch (name)
                {
                    case "PPTMarkup":
                        type = KEYTYPE_PPTMARKUP;
                        break;
                    case "MegaphoneSwitch":
                        type = KEYTYPE_MEGAPHONE;
                        break;
                    case "Customized":
                        type = KEYTYPE_KEYBOARD;
                        ParseCustomKey(GetCustomKey(slot), out modifier, out usage);
                        break;
                    case "None":
                        type = KEYTYPE_KEYBOARD;
                        break;
                }

                config[0] |= (byte)(type << (2 * slot));
                config[1 + 2 * slot] = modifier;
                config[2 + 2 * slot] = usage;
            }
            return config;
        }

        // 设备回报的按键设置: {单击类型, 修饰键, 键码, 长按类型, 修饰键, 键码, 0, 0}
        public static void SetCutomerKeyval(byte[] keyval)
        {
            for (int slot = 0; slot < 2; slot++)
            {
                CUSTMERKEYINFO info;
                info.type = (byte)(keyval[3 * slot] & 0x3);
                info.key_control = keyval[3 * slot + 1];
                info.key_val = keyval[3 * slot + 2];

                string name;
                string custom = "None";
                switch (info.type)
                {
                    case KEYTYPE_SELFMARKUP:
                        name = "SelfMarkup";
                        break;
                    case KEYTYPE_PPTMARKUP:
                        name = "PPTMarkup";
                        break;
                    case KEYTYPE_MEGAPHONE:
                        name = "MegaphoneSwitch";
                        break;
                    default:
                        custom = FormatCustomKey(info.key_control, info.key_val);
                        name = (custom == "None") ? "None" : "Customized";
                        break;
                }

                SetShutcut(slot, name);
                SetCustomKey(slot, new HotKey("Customized", custom));
                Trace.WriteLine(string.Format("设备按键{0}: {1} {2}", slot, name, custom));
            }
        }

        // "Ctrl+Shift+F5" -> 修饰键 0x03, 键码 0x3E; "ConsumerPage+0xE9" -> 0xFF, 0xE9
        internal static void ParseCustomKey(string text, out byte modifier, out byte usage)
        {
            modifier = 0;
            usage = 0;
            if (string.IsNullOrEmpty(text) || text == "None")
            {
                return;
            }

            foreach (string part in text.Split('+'))
            {
                string name = part.Trim();
                switch (name)
                {
                    case "Ctrl":
                        modifier |= (byte)HotKeyModifiers.Control;
                        break;
                    case "Shift":
                        modifier |= (byte)HotKeyModifiers.Shift;
                        break;
                    case "Alt":
                        modifier |= (byte)HotKeyModifiers.Alter;
                        break;
                    case "Win":
                        modifier |= (byte)HotKeyModifiers.Windows;
                        break;
                    case "ConsumerPage":
                        modifier = (byte)HotKeyModifiers.ConsumerPage;
                        break;
                    default:
                        if (name.StartsWith("0x"))
                        {
                            usage = Convert.ToByte(name.Substring(2), 16);
                        }
                        else
                        {
                            foreach (KeyValuePair<string, byte> entry in KeyUsages)
                            {
                                if (entry.Key == name)
                                {
                                    usage = entry.Value;
                                    break;
                                }
                            }
                        }
                        break;
                }
            }
        }

        // 修饰键 0x03, 键码 0x3E -> "Ctrl+Shift+F5"; 左右修饰键同名, 表中没有的键码写作 "0x..";
        // 消费类按键 (修饰键 0xFF) 写作 "ConsumerPage+0x.."
        private static string FormatCustomKey(byte modifier, byte usage)
        {
            if (modifier == 0 && usage == 0)
            {
                return "None";
            }

            if (modifier == (byte)HotKeyModifiers.ConsumerPage)
            {
                return "ConsumerPage+0x" + usage.ToString("X2");
            }

            List<string> parts = new List<string>();
            if ((modifier & (byte)(HotKeyModifiers.LControl | HotKeyModifiers.RControl)) != 0)
            {
                parts.Add("Ctrl");
            }
            if ((modifier & (byte)(HotKeyModifiers.LShift | HotKeyModifiers.RShift)) != 0)
            {
                parts.Add("Shift");
            }
            if ((modifier & (byte)(HotKeyModifiers.LAlter | HotKeyModifiers.RAlter)) != 0)
            {
                parts.Add("Alt");
            }
            if ((modifier & (byte)(HotKeyModifiers.LGUI | HotKeyModifiers.RGUI)) != 0)
            {
                parts.Add("Win");
            }
            if (usage != 0)
            {
                string name = "0x" + usage.ToString("X2");
                foreach (KeyValuePair<string, byte> entry in KeyUsages)
                {
                    if (entry.Value == usage)
                    {
                        name = entry.Key;
                        break;
                    }
                }
                parts.Add(name);
            }
            return string.Join("+", parts);
        }

        // System.Windows.Input.Key 的名称 -> HID 键盘用法码; 同一键码的别名排在后面
        private static readonly List<KeyValuePair<string, byte>> KeyUsages = BuildKeyUsages();

        private static List<KeyValuePair<string, byte>> BuildKeyUsages()
        {
            List<KeyValuePair<string, byte>> table = new List<KeyValuePair<string, byte>>();
            void Add(string name, int usage)
            {
                table.Add(new KeyValuePair<string, byte>(name, (byte)usage));
            }

            for (int i = 0; i < 26; i++)
            {
                Add(((char)('A' + i)).ToString(), 0x04 + i);
            }
            for (int i = 1; i <= 9; i++)
            {
                Add("D" + i, 0x1D + i);
            }
            Add("D0", 0x27);
            Add("Return", 0x28);
            Add("Enter", 0x28);
            Add("Escape", 0x29);
            Add("Back", 0x2A);
            Add("Tab", 0x2B);
            Add("Space", 0x2C);
            Add("OemMinus", 0x2D);
            Add("OemPlus", 0x2E);
            Add("OemOpenBrackets", 0x2F);
            Add("Oem4", 0x2F);
            Add("OemCloseBrackets", 0x30);
            Add("Oem6", 0x30);
            Add("OemPipe", 0x31);
            Add("Oem5", 0x31);
            Add("OemSemicolon", 0x33);
            Add("Oem1", 0x33);
            Add("OemQuotes", 0x34);
            Add("Oem7", 0x34);
            Add("OemTilde", 0x35);
            Add("Oem3", 0x35);
            Add("OemComma", 0x36);
            Add("OemPeriod", 0x37);
            Add("OemQuestion", 0x38);
            Add("Oem2", 0x38);
            Add("Capital", 0x39);
            Add("CapsLock", 0x39);
            for (int i = 1; i <= 12; i++)
            {
                Add("F" + i, 0x39 + i);
            }
            Add("Snapshot", 0x46);
            Add("PrintScreen", 0x46);
            Add("Scroll", 0x47);
            Add("Pause", 0x48);
            Add("Insert", 0x49);
            Add("Home", 0x4A);
            Add("Prior", 0x4B);
            Add("PageUp", 0x4B);
            Add("Delete", 0x4C);
            Add("End", 0x4D);
            Add("Next", 0x4E);
            Add("PageDown", 0x4E);
            Add("Right", 0x4F);
            Add("Left", 0x50);
            Add("Down", 0x51);
            Add("Up", 0x52);
            Add("NumLock", 0x53);
            Add("Divide", 0x54);
            Add("Multiply", 0x55);
            Add("Subtract", 0x56);
            Add("Add", 0x57);
            for (int i = 1; i <= 9; i++)
            {
                Add("NumPad" + i, 0x58 + i);
            }
            Add("NumPad0", 0x62);
            Add("Decimal", 0x63);
            Add("OemBackslash", 0x64);
            Add("Oem102", 0x64);
            Add("Apps", 0x65);
            for (int i = 13; i <= 24; i++)
            {
                Add("F" + i, 0x5B + i);
            }
            Add("VolumeMute", 0x7F);
            Add("VolumeUp", 0x80);
            Add("VolumeDown", 0x81);
            return table;
        }

        #endregion

        #region 界面

        // 文本在指定字体字号下的显示宽度
        public static double MeasureTextWidth(string text, double fontSize, string fontFamily)
        {
            FormattedText formatted = new FormattedText(text ?? "", CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(fontFamily), fontSize, Brushes.Black, 1.0);
            return formatted.WidthIncludingTrailingWhitespace;
        }

        // 任务栏通知区的工具栏窗口: Shell_TrayWnd -> TrayNotifyWnd -> SysPager -> ToolbarWindow32
        public static IntPtr FindTrayToolbarWindow()
        {
            IntPtr hWnd = NativeMethods.FindWindow("Shell_TrayWnd", null);
            if (hWnd != IntPtr.Zero)
            {
                hWnd = NativeMethods.FindWindowEx(hWnd, IntPtr.Zero, "TrayNotifyWnd", null);
            }
            if (hWnd != IntPtr.Zero)
            {
                hWnd = NativeMethods.FindWindowEx(hWnd, IntPtr.Zero, "SysPager", null);
            }
            if (hWnd != IntPtr.Zero)
            {
                hWnd = NativeMethods.FindWindowEx(hWnd, IntPtr.Zero, "ToolbarWindow32", null);
            }
            return hWnd;
        }

        #endregion
    }
}
