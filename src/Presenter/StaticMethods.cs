using NAudio.CoreAudioApi;
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace Presenter
{
    /// <summary>
    /// 公用的静态方法: 资源、语言、时间戳、窗口、音频端点
    /// </summary>
    public static class StaticMethods
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        #region 资源

        // 当前界面语言的字符串字典
        public static Uri GetResourceDictionary()
        {
            if (IsChineseLan(CultureInfo.CurrentUICulture.Name))
            {
                return new Uri("pack://application:,,,/Resources/Lang/zh-CN.xaml");
            }
            return new Uri("pack://application:,,,/Resources/Lang/en-US.xaml");
        }

        // 读取字符串资源, 没有时返回键名
        public static string GetResource(string key)
        {
            string text = null;
            if (Application.Current != null)
            {
                text = Application.Current.Resources[key] as string;
            }
            return text ?? key;
        }

        public static string GetResourceUri(string file)
        {
            return "pack://application:,,,/Resources/" + file;
        }

        // 图片资源
        public static string GetBinaryUri(string file)
        {
            return "pack://application:,,,/Resources/" + file;
        }

        // 相对路径, 用于 Application.GetResourceStream
        public static string GetBinaryPath(string file)
        {
            return "Resources/" + file;
        }

        public static bool IsChineseLan(string culture)
        {
            return culture != null && culture.StartsWith("zh", StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region 时间戳

        // Unix 时间戳(秒)
        public static ulong GetTimeStamp()
        {
            return (ulong)(DateTime.UtcNow - UnixEpoch).TotalSeconds;
        }

        // Unix 时间戳(秒)转本地时间
        public static DateTime ConvertTimeStampToDateTime(ulong timeStamp)
        {
            return UnixEpoch.AddSeconds(timeStamp).ToLocalTime();
        }

        #endregion

        #region 窗口

        public static string GetActiveWindowTitle()
        {
            return GetWindowTitle(NativeMethods.GetForegroundWindow());
        }

        public static string GetWindowTitle(IntPtr hWnd)
        {
            const int count = 256;
            StringBuilder text = new StringBuilder(count);
            if (hWnd != IntPtr.Zero)
            {
                NativeMethods.GetWindowText(hWnd, text, count);
            }
            return text.ToString();
        }

        // 显示桌面(同任务栏的"显示桌面")
        public static void ShowDesktop()
        {
            Type shellType = Type.GetTypeFromProgID("Shell.Application");
            if (shellType == null)
            {
                return;
            }
            object shell = Activator.CreateInstance(shellType);
            try
            {
                shellType.InvokeMember("ToggleDesktop", BindingFlags.InvokeMethod, null, shell, null);
            }
            finally
            {
                Marshal.ReleaseComObject(shell);
            }
        }

        public static string Distinguish64or32System()
        {
            return Environment.Is64BitOperatingSystem ? "64" : "32";
        }

        #endregion

        #region 几何

        // 线段 p1->p2 穿过矩形的哪一条边
        public static IntersectionSide GetIntersection(Point p1, Point p2, Rect rect)
        {
            LineSegment path = new LineSegment(p1, p2);
            IntersectionSide[] sides = { IntersectionSide.Left, IntersectionSide.Right, IntersectionSide.Top, IntersectionSide.Buttom };
            // 终点须在该边之外, 只从边上出发不算穿过
            bool[] beyond = { p2.X < rect.Left, p2.X > rect.Right, p2.Y < rect.Top, p2.Y > rect.Bottom };
            for (int i = 0; i < sides.Length; i++)
            {
                if (beyond[i] && IsIntersect(path, new LineSegment(rect, sides[i])))
                {
                    return sides[i];
                }
            }
            return IntersectionSide.None;
        }

        // 两线段是否相交(含端点接触)
        private static bool IsIntersect(LineSegment a, LineSegment b)
        {
            double d1 = Cross(b.x1, b.y1, b.x2, b.y2, a.x1, a.y1);
            double d2 = Cross(b.x1, b.y1, b.x2, b.y2, a.x2, a.y2);
            double d3 = Cross(a.x1, a.y1, a.x2, a.y2, b.x1, b.y1);
            double d4 = Cross(a.x1, a.y1, a.x2, a.y2, b.x2, b.y2);

            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
            {
                return true;
            }
            return (d1 == 0 && OnSegment(b, a.x1, a.y1)) || (d2 == 0 && OnSegment(b, a.x2, a.y2))
                || (d3 == 0 && OnSegment(a, b.x1, b.y1)) || (d4 == 0 && OnSegment(a, b.x2, b.y2));
        }

        // (bx-ax)*(py-ay) - (by-ay)*(px-ax)
        private static double Cross(double ax, double ay, double bx, double by, double px, double py)
        {
            return (bx - ax) * (py - ay) - (by - ay) * (px - ax);
        }

        // 共线点 (x,y) 是否在线段范围内
        private static bool OnSegment(LineSegment s, double x, double y)
        {
            return x >= Math.Min(s.x1, s.x2) && x <= Math.Max(s.x1, s.x2)
                && y >= Math.Min(s.y1, s.y2) && y <= Math.Max(s.y1, s.y2);
        }

        #endregion

        #region 音频端点

        // 名称包含 name 的已启用录音设备, 没有时返回 null
        public static MMDevice GetMicrophoneDevice(string name)
        {
            using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
            {
                foreach (MMDevice device in enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active))
                {
                    if (device.FriendlyName.Contains(name))
                    {
                        return device;
                    }
                }
            }
            return null;
        }

        // 名称为 name 的已启用播放设备(名称同扬声器列表), 没有时返回 null
        public static MMDevice GetSpeakerDevice(string name)
        {
            using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
            {
                foreach (MMDevice device in enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
                {
                    if (device.FriendlyName == name)
                    {
                        return device;
                    }
                }
            }
            return null;
        }

        // 系统默认播放设备(与扬声器列表取默认时同一角色), 没有时返回 null
        public static MMDevice GetDefaultSpeakerDevice()
        {
            using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
            {
                if (!enumerator.HasDefaultAudioEndpoint(DataFlow.Render, Role.Console))
                {
                    return null;
                }
                return enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
            }
        }

        // 选中的扬声器, 不存在时用默认扬声器(同 NAudioRecorder.Speaker_Init)
        private static MMDevice GetSpeakerOrDefault(string name)
        {
            return GetSpeakerDevice(name) ?? GetDefaultSpeakerDevice();
        }

        public static void SetSpeakerMute(string name, bool mute)
        {
            MMDevice device = GetSpeakerOrDefault(name);
            if (device != null)
            {
                device.AudioEndpointVolume.Mute = mute;
            }
        }

        // 音量 0-100
        public static int GetSpeakerVolume(string name)
        {
            MMDevice device = GetSpeakerOrDefault(name);
            if (device == null)
            {
                return 0;
            }
            return (int)Math.Round(device.AudioEndpointVolume.MasterVolumeLevelScalar * 100);
        }

        // 音量 0-100
        public static void SetSpeakerVolume(string name, int volume)
        {
            MMDevice device = GetSpeakerOrDefault(name);
            if (device != null)
            {
                device.AudioEndpointVolume.MasterVolumeLevelScalar = volume / 100.0f;
            }
        }

        #endregion
    }
}
