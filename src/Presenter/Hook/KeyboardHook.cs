using System;
using System.Runtime.InteropServices;

namespace Presenter.Hook
{
    // 全局低级键盘钩子 (WH_KEYBOARD_LL)
    public class KeyboardHook : LowLevelHook
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_SYSKEYUP = 0x0105;

        public enum VKeys
        {
            ESCAPE = 0x1B,
            F21 = 0x84,
            F22 = 0x85,
            LCONTROL = 0xA2,
            RCONTROL = 0xA3
        }

        public class HookEventArgs : EventArgs
        {
            public HookEventArgs(VKeys key)
            {
                Key = key;
            }

            public VKeys Key { get; }
        }

        public delegate void KeyboardHookCallback(object sender, HookEventArgs e);

        public event KeyboardHookCallback KeyDown;
        public event KeyboardHookCallback KeyUp;

        public KeyboardHook() : base(NativeMethods.WH_KEYBOARD_LL)
        {
        }

        protected override void OnHook(int msg, IntPtr lParam)
        {
            // KBDLLHOOKSTRUCT 第一个字段为 vkCode
            VKeys key = (VKeys)Marshal.ReadInt32(lParam);
            KeyboardHookCallback handler = null;
            if (msg == WM_KEYDOWN || msg == WM_SYSKEYDOWN)
                handler = KeyDown;
            else if (msg == WM_KEYUP || msg == WM_SYSKEYUP)
                handler = KeyUp;

            // 异步派发：钩子过程须尽快返回，否则系统会移除钩子（处理函数里会弹出模态窗口）
            if (handler != null)
                dispatcher.BeginInvoke(handler, this, new HookEventArgs(key));
        }
    }
}
