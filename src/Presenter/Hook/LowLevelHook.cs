using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace Presenter.Hook
{
    // 全局低级钩子的安装: 钩子过程在安装线程上被调用, 事件经 dispatcher 异步派发
    public abstract class LowLevelHook
    {
        private readonly int hookType;
        // 委托保存在字段中，防止被 GC 回收
        private NativeMethods.HookProc hookProc;
        private IntPtr hookId = IntPtr.Zero;
        protected Dispatcher dispatcher;

        protected LowLevelHook(int hookType)
        {
            this.hookType = hookType;
        }

        public void Install()
        {
            if (hookId != IntPtr.Zero)
                return;

            dispatcher = Dispatcher.CurrentDispatcher;
            hookProc = HookCallback;
            using (ProcessModule module = Process.GetCurrentProcess().MainModule)
            {
                hookId = NativeMethods.SetWindowsHookEx(hookType, hookProc, NativeMethods.GetModuleHandle(module.ModuleName), 0);
            }
            if (hookId == IntPtr.Zero)
                Trace.WriteLine(string.Format("SetWindowsHookEx({0}) failed, error {1}", hookType, Marshal.GetLastWin32Error()));
        }

        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                OnHook(wParam.ToInt32(), lParam);
            }
            return NativeMethods.CallNextHookEx(hookId, nCode, wParam, lParam);
        }

        // 钩子过程须尽快返回，否则系统会移除钩子: 处理函数用 dispatcher.BeginInvoke 派发
        protected abstract void OnHook(int msg, IntPtr lParam);
    }
}
