using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace Presenter.Hook
{
    // 全局低级键盘钩子 (WH_KEYBOARD_LL)
    public class KeyboardHook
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

        // 委托保存在字段中，防止被 GC 回收
        private NativeMethods.HookProc hookProc;
        private IntPtr hookId = IntPtr.Zero;
        private Dispatcher dispatcher;

        public void Install()
        {
            if (hookId != IntPtr.Zero)
                return;

            dispatcher = Dispatcher.CurrentDispatcher;
            hookProc = HookCallback;
            hookId = NativeMethods.SetLowLevelHook(NativeMethods.WH_KEYBOARD_LL, hookProc);
        }

        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                int msg = wParam.ToInt32();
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
            return NativeMethods.CallNextHookEx(hookId, nCode, wParam, lParam);
        }
    }
}
