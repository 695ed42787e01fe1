using System;
using System.Runtime.InteropServices;

namespace Presenter.Hook
{
    // 全局低级鼠标钩子 (WH_MOUSE_LL)
    class MouseHook : LowLevelHook
    {
        private const int WM_MOUSEMOVE = 0x0200;
        private const int WM_LBUTTONDOWN = 0x0201;

        [StructLayout(LayoutKind.Sequential)]
        public struct MSLLHOOKSTRUCT
        {
            public NativeMethods.POINT pt;
            public uint mouseData;
            public uint flags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        public delegate void MouseHookCallback(MSLLHOOKSTRUCT mouseStruct);

        public event MouseHookCallback MouseMove;
        public event MouseHookCallback LeftButtonDown;

        public MouseHook() : base(NativeMethods.WH_MOUSE_LL)
        {
        }

        protected override void OnHook(int msg, IntPtr lParam)
        {
            MouseHookCallback handler = null;
            if (msg == WM_MOUSEMOVE)
                handler = MouseMove;
            else if (msg == WM_LBUTTONDOWN)
                handler = LeftButtonDown;

            // 异步派发：钩子过程须尽快返回，否则系统会移除钩子
            if (handler != null)
            {
                MSLLHOOKSTRUCT mouseStruct = (MSLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(MSLLHOOKSTRUCT));
                dispatcher.BeginInvoke(handler, mouseStruct);
            }
        }
    }
}
