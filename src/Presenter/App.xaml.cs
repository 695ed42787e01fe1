/*
 * Runs the tray-resident presenter application and routes everything that happens to it. Startup
 * sets up logging and the single-instance mutex, and copies the program off a removable drive if
 * needed. Device messages from UsbHid arrive in NotifyMessage, and global keyboard and mouse hooks
 * arrive in the Hook* handlers; both open or close one overlay at a time (a spotlight, magnifier
 * or laser scene, the dark screen, or full-time markup) through the shared mode and flag fields.
 * Opening an overlay demotes other processes' topmost windows, and every exit path restores them.
 * The tray menu and the shortcut helpers manage auto-start, update and uninstall.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Reflection;
using System.Windows.Resources;
using System.Threading;
using System.Diagnostics;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Input;
using System.Management;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows.Media;
using Presenter.Windows;
using Presenter.Model;
using System.Drawing;
using Presenter.Hook;
using System.Security.Permissions;
using Microsoft.Win32;
using System.Text;
using System.Windows.Forms;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using System.Runtime.ConstrainedExecution;
using System.Windows.Media.Media3D;

namespace Presenter
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application, IDisposable
    {
        /// <summary>
        /// Custom window message sent to an already running instance so that it brings itself
        /// forward; the receiving window's handler decides what it does.
        /// </summary>
        public const int WM_Visible_Wnd = 0x0402;

        /// <summary>
        /// Raised with a null EventArgs when the device reports a scene action, or on mouse
        /// movement in touch control mode, but only while a scene is open.
        /// </summary>
        public delegate void SceneRefreshCallback(object sender, EventArgs e);
        public event SceneRefreshCallback SceneRefresh;

        /// <summary>
        /// KeyDownHook only fires for Escape, and only when no scene is open and full-time markup
        /// is off. KeyUpHook fires for every key release.
        /// </summary>
        public event KeyboardHook.KeyboardHookCallback KeyDownHook;
        public event KeyboardHook.KeyboardHookCallback KeyUpHook;

        /// <summary>
        /// Named mutex created in OnStartup with initial ownership; a second process that finds it
        /// already existing exits.
        /// </summary>
        Mutex mutex;
        MouseHook mouseHook = new MouseHook();
        KeyboardHook keyboardHook = new KeyboardHook();

        private NotifyIcon notifyIcon;
        private System.Windows.Forms.ToolStripMenuItem MenuAutoStart;
        private System.Windows.Forms.ToolStripMenuItem MenuDeviceInsertAutoStart;

        /// <summary>
        /// Current UI state, one of Nothing, Scene, Config or Prompt. Most handlers branch on it,
        /// and SceneOpen, SceneClose, ShowMain and HideMain rewrite it.
        /// </summary>
        private Mode mode;
        /// <summary>
        /// Scene last opened by SceneOpen; it is also read by the ZOOM message to pick which scale
        /// level to change.
        /// </summary>
        private Scene scene;
        /// <summary>
        /// True while the dark screen is requested. It is cleared by any key, by a mouse click, by
        /// a display change, and by entering full-time markup.
        /// </summary>
        private bool blackScreenEnabled;
        private bool selfMarkupEnabled;

        /// <summary>
        /// Read from LocalConfig at startup; while still true, ShowMain forces Config mode so the
        /// main window appears on the first run.
        /// </summary>
        private bool firstLaunch;

        /// <summary>
        /// Tracks whether recandplay was started through a MIC_OPEN message, so that a stop or a
        /// device disconnect only calls Stop once.
        /// </summary>
        private bool MicrophoneIsOpen;

        /// <summary>
        /// Set to 96 divided by the horizontal screen DPI each time SceneOpen runs, for example
        /// 0.75 at 128 DPI.
        /// </summary>
        private double scaleFactor = 1.0;
        /// <summary>
        /// Path of the executable copy made by ProgramSetup; it stays empty unless the program ran
        /// from a removable drive. Shortcuts target it in that case.
        /// </summary>
        private string copyFilePath;
        /// <summary>
        /// Set by a Ctrl key down and cleared by a Ctrl key up in the keyboard hook. It gates the
        /// Ctrl+F21 and Ctrl+F22 shortcuts.
        /// </summary>
        private bool bCtrlPress;
        /// <summary>
        /// Blocks key-repeat for the Ctrl shortcuts: it is set on the first qualifying key down and
        /// cleared by any key up.
        /// </summary>
        private bool isKeydown;

        private MainWindow winMain;
        private PromptWindow winPrompt;
        private FlyWindow winFly;
        private VirtualSpotlight winSpotlight;
        private VirtualMagnifier winMagnifier;
        private VirtualLaser winLaser;
        private VirtualDark winDark;
        private VirtualSelfMarkup winSelfMarkup;
        private TimerSettings winTimerSetting;
        private AuthorCheck author;

        /// <summary>
        /// NotifyMessage ignores all device messages until OnStartup has built every window and the
        /// tray icon and sets this true.
        /// </summary>
        private bool isInited = false;
        private string AppVersion = "";
        private string OsVersion = "";
        private bool OsServer;

        /// <summary>
        /// Audio recorder started and stopped by MIC_OPEN messages and stopped on device
        /// disconnect; GetMicStatus reads its isStart flag.
        /// </summary>
        Audio_Wave.NAudioRecorder recandplay;


        /// <summary>
        /// The order of steps matters. Configuration and resources load before anything reads a
        /// string resource. The update and removable-drive handling, the DLL release and the
        /// single-instance check all run before any hook is installed. The mutex, the main window,
        /// the hooks and UsbHid come before the overlay windows, and isInited is set last.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The microphone is treated as closed at launch, regardless of any state kept by the
            // recorder.
            MicrophoneIsOpen = false;
            // LocalConfig must be initialised before GetFirstLaunch and every later LocalConfig
            // read in this method.
            LocalConfig.Init();
            firstLaunch = LocalConfig.GetFirstLaunch();

            // Swaps in the application resource dictionary; every StaticMethods.GetResource lookup
            // below depends on it.
            Resources = new ResourceDictionary
            {
                Source = StaticMethods.GetResourceDictionary()
            };

            // Trace output from here on goes to the Logger listener instead of the default
            // listener, and AutoFlush writes each line immediately.
            Trace.Listeners.Add(new Logger());
            Trace.Listeners.Remove("Default");
            Trace.AutoFlush = true;

            // Logs the OS and application versions and fills OsVersion, OsServer and AppVersion.
            GetSystemInfo();

            // 设置异常节点消息
            DispatcherUnhandledException += UnhandledException;

            // Folder under LocalApplicationData named after the assembly; it is created if
            // missing, and DeleteProgramClick later writes its batch file here.
            string logPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + Assembly.GetExecutingAssembly().GetName().Name + @"\";
            Trace.WriteLine(@"应用程序: " + appAllPath);
            Trace.WriteLine(@"工作目录: " + logPath);
            // Only creates the log folder; nothing in this method writes a file there directly.
            if (Directory.Exists(logPath) == false) {
                Directory.CreateDirectory(logPath);
            }

            //设置图像加速检测
            Trace.WriteLine(string.Format("图像加速级别: {0}", RenderCapability.Tier >> 16));

            // The launch "setup <dest>" copies this executable over dest and starts it. On success
            // the process exits with code 1; on failure an error box is shown and startup
            // continues normally.
            if (e.Args.Length == 2 && string.CompareOrdinal(e.Args[0], "setup") == 0)
            {
                if (ApplicationUpdate(e.Args[1]))
                {
                    // Exit code 1 is used here even though the update succeeded.
                    Environment.Exit(1);
                }

                MessageBox.Show(StaticMethods.GetResource("UpdaterSetupError"), StaticMethods.GetResource("UpdaterError"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            // createdNew is filled by the Mutex constructor below.
            bool createdNew = false;
            copyFilePath = String.Empty;

            // When run from a removable drive, the executable is copied to the local work folder
            // (no restart) so that shortcuts can point at the copy through copyFilePath.
            if (this.IsProgramOnRemovable())
            {
                ProgramSetup(false);
            }

            // Writes the embedded audio library into the current directory as a hidden file, but
            // only if it is not already there.
            ReleaseDllFromResource(false, "NAudio.dat", "Naudio.dll");

            //检查工作目录是否有NAudio.dll文件，如果没有可能是因为无权限释放。此时提示用户，并有程序退出。
            if (File.Exists("Naudio.dll") == false)
            {
                // The file is still missing, which means writing to the current directory failed.
                // The user is told, and ProgramSetup(true) copies the program to the local work
                // folder and starts it from there. The Exit call only runs if that restart did not
                // already end the process.
                MessageBox.Show(StaticMethods.GetResource("MsgNoWriteAuthorization"));
                ProgramSetup(true);
                Environment.Exit(1);
            }

            // Requests initial ownership of the named mutex; createdNew is false when another
            // process already created it.
            mutex = new Mutex(true, "PELVEDORPresenter2", out createdNew);

            if (createdNew == false)
            {
                // Finds the running instance's window by its localized title. If found, the window
                // is sent WM_Visible_Wnd with wParam 1; this process then exits either way.
                IntPtr hWnd = NativeMethods.FindWindow(null, StaticMethods.GetResource("ApplicationName"));
                if (hWnd != IntPtr.Zero)
                {
                    NativeMethods.SendMessage(hWnd, WM_Visible_Wnd, 1, 0);
                }
                System.Environment.Exit(1);
            }

            // 加载主窗口
            winMain = new MainWindow();
            // The window handle is created while the window stays hidden, so the main window can
            // take device and window messages before it is ever shown.
            winMain.InitHwnd();
            winMain.Hide();

            // 如果电量低提示
            winFly = new FlyWindow(); 
            
            // 安装钩子
            mouseHook.MouseMove += HookMouseMove;
            // Both hooks are installed before the splash screen, so key and mouse events can
            // arrive early; device messages are still ignored until isInited is set.
            mouseHook.LeftButtonDown += HookMouseLButtonDown;
            mouseHook.Install();

            // Key down and key up are both hooked; the Ctrl tracking and the repeat blocking need
            // the key-up events.
            keyboardHook.KeyDown += HookKeyDown;
            keyboardHook.KeyUp += HookKeyUp;
            keyboardHook.Install();


            // 加载启动画面
            this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            SplashWindow winSplash = new SplashWindow();
            // ShowDialog blocks here until the splash window closes.
            winSplash.ShowDialog();

            // The recorder and the USB HID layer start only after the splash. NotifyMessage
            // callbacks from UsbHid are dropped until isInited is set below.
            recandplay = new Audio_Wave.NAudioRecorder();
            UsbHid.Init();
            UsbHid.Start();

            // 初始化变量
            mode = Mode.Nothing;
            // Both overlay flags start off, matching the overlay windows that are closed just
            // below.
            blackScreenEnabled = false;
            selfMarkupEnabled = false;

            //初始化窗体
            winPrompt = new PromptWindow();
            // Each overlay window is created and then immediately put into its closed state, so
            // later SceneOpen and SceneClose calls start from a known state.
            winPrompt.Hide();
            // VirtualSpotlight, VirtualMagnifier and VirtualLaser are the three scene windows that
            // SceneOpen switches between.
            winSpotlight = new VirtualSpotlight();
            winSpotlight.SceneClose();
            winMagnifier = new VirtualMagnifier();
            winMagnifier.SceneClose();
            winLaser = new VirtualLaser();
            winLaser.SceneClose();

            // VirtualDark backs the dark screen and VirtualSelfMarkup backs full-time markup;
            // these are driven by BlackScreen and SelfMarkup rather than SceneOpen.
            winDark = new VirtualDark();
            winDark.SceneClose();
            winSelfMarkup = new VirtualSelfMarkup();
            winSelfMarkup.SceneClose();

            // 初始化托盘图标
            InitialTray();

            // 打开主窗口
            ShowMain();

            // 主窗口初始化结束
            isInited = true;

            // 注册系统设置变更的响应
            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
            //设置自动启动
            ((App)Application.Current).SetAutoStart(LocalConfig.GetAutoStart());

            // First-run work: the flag is cleared and saved, so it only happens once, and then a
            // check for a new version is started.
            if(firstLaunch)
            {
                // Clearing the field also stops later ShowMain calls from forcing Config mode.
                firstLaunch = false;
                LocalConfig.SetFirstLaunch(firstLaunch);
                Trace.WriteLine("应用程序第一次加载");
                // The version check runs only on the first launch.
                winMain.CheckNewVersion();
            }
            //author
            author = new AuthorCheck();
            // The authorization check starts last; author is null until this line runs, and
            // Author_AudioIsEnable and Author_CurTypeIsDisabled read it.
            author.Author_StartCheck();

        }

        /// <summary>
        /// Reports the recorder's own isStart flag rather than MicrophoneIsOpen.
        /// </summary>
        public bool GetMicStatus()
        {
            return recandplay.isStart;
        }
        public bool Author_AudioIsEnable()
        {
            return author.Author_AudioIsEnable;
        }
        /// <summary>
        /// A product counts as disabled if its brand equals a nonzero disabled brand, or if its
        /// type's bit is set in the disabled-type mask: bit 0 for H90S, bit 1 for H108, bit 2 for
        /// H106. For example, a mask of 5 (binary 101) disables H90S and H106 but not H108.
        /// </summary>
        public bool Author_CurTypeIsDisabled()
        {
            string type = winMain.GetCurrentProductType();
            byte brand = winMain.GetCurrentBrand();

            // A disabled brand of 0 means no brand is blocked.
            if (author.Author_DisabledBrand != 0 && author.Author_DisabledBrand == brand)
                return true;

            if (type == "H90S" && (author.Author_DisabledType & (1 << 0)) != 0)
                return true;

            if (type == "H108" && (author.Author_DisabledType & (1 << 1)) != 0)
                return true;

            if (type == "H106" && (author.Author_DisabledType & (1 << 2)) != 0)
                return true;

            return false;
        }

        /// <summary>
        /// Unsubscribes from the static SystemEvents first, then puts back any demoted topmost
        /// windows, then shuts down logging and the USB layer.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            // 取消注册系统设置变更的响应
            SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;

            // Restores other programs' topmost state in case the application exits while an
            // overlay is still open.
            RestoreTopMostApp();
            LogCollect.Shutdown();
            UsbHid.Exit();

            // base.OnExit runs last, after the device layer has been released.
            base.OnExit(e);
        }

        // 未处理异常
        private void UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Any exception that reaches the dispatcher is logged and shown, marked handled, and
            // then ends the process with code 1; the application never continues after one.
            Trace.WriteLine("程序异常:" + e.Exception.Message);
            MessageBox.Show(e.Exception.Message);
            e.Handled = true;
            Environment.Exit(1);
        }

        // 显示设置变更
        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            // Only one overlay is torn down: a scene first; otherwise the dark screen; otherwise
            // full-time markup. All five overlay windows are then told about the change.
            Trace.WriteLine("显示设置变更");

            if (mode == Mode.Scene)
            {
                Trace.WriteLine("显示设置改变退出场景");
                // SceneClose also restores demoted topmost windows and tells the device that the
                // scene closed.
                SceneClose();
            }
            else if (blackScreenEnabled)
            {
                Trace.WriteLine("显示设置改变退出黑屏");
                // The device is told the dark screen ended before the local flag and window are
                // reset, the same order the key and mouse handlers use.
                UsbHid.BlackScreenQuit();
                blackScreenEnabled = false;
                winDark.SceneClose();
                RestoreTopMostApp();
            }
            else if (selfMarkupEnabled)
            {
                Trace.WriteLine("显示设置改变退出全时标注模式");
                UsbHid.SelfMarkupQuit();
                selfMarkupEnabled = false;
                winSelfMarkup.SceneClose();
                RestoreTopMostApp();
            }

            // Every overlay window is notified, including ones that are closed, so each can
            // recompute its geometry for the new layout.
            winSpotlight.OnDisplaySettingsChanged(sender, e);
            winMagnifier.OnDisplaySettingsChanged(sender, e);
            winLaser.OnDisplaySettingsChanged(sender, e);
            winDark.OnDisplaySettingsChanged(sender, e);
            winSelfMarkup.OnDisplaySettingsChanged(sender, e);
        }


        #region 弹窗/蒙版回调函数

        // 场景期间被取消置顶的其他程序窗口（按原 Z 序从上到下）
        private List<IntPtr> topMostWindows = new List<IntPtr>();

        // 取消其他程序可见置顶窗口的置顶，使场景窗口在最上层
        private void SaveTopMostApp()
        {
            // Windows owned by this process are skipped, so the application's own overlay windows
            // keep their topmost state.
            uint currentPid = (uint)Process.GetCurrentProcess().Id;
            List<IntPtr> found = new List<IntPtr>();
            NativeMethods.EnumWindows((hWnd, lParam) =>
            {
                uint pid;
                NativeMethods.GetWindowThreadProcessId(hWnd, out pid);
                // A window qualifies only if it is visible and has the WS_EX_TOPMOST extended
                // style.
                if (pid != currentPid && NativeMethods.IsWindowVisible(hWnd)
                    && (NativeMethods.GetWindowLong(hWnd, NativeMethods.GWL_EXSTYLE) & NativeMethods.WS_EX_TOPMOST) != 0)
                {
                    found.Add(hWnd);
                }
                // Returning true keeps EnumWindows going through every top-level window.
                return true;
            }, IntPtr.Zero);

            foreach (IntPtr hWnd in found)
            {
                // The flags keep the position and size and do not activate the window; only the
                // topmost band changes.
                if (NativeMethods.SetWindowPos(hWnd, NativeMethods.HWND_NOTOPMOST, 0, 0, 0, 0,
                        NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOACTIVATE)
                    && !topMostWindows.Contains(hWnd))
                {
                    topMostWindows.Add(hWnd);
                }
            }
            Trace.WriteLine(string.Format("取消置顶窗口 {0} 个", topMostWindows.Count));
        }

        // 恢复之前取消置顶的窗口
        private void RestoreTopMostApp()
        {
            // Calling this with nothing saved does nothing, so every overlay exit path can call it
            // unconditionally.
            if (topMostWindows.Count == 0)
                return;

            // 自下而上恢复，保持原来的 Z 序
            for (int i = topMostWindows.Count - 1; i >= 0; i--)
            {
                NativeMethods.SetWindowPos(topMostWindows[i], NativeMethods.HWND_TOPMOST, 0, 0, 0, 0,
                    NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOACTIVATE);
            }
            Trace.WriteLine(string.Format("恢复置顶窗口 {0} 个", topMostWindows.Count));
            // The list is emptied, so a second restore does nothing until SaveTopMostApp runs
            // again.
            topMostWindows.Clear();
        }

        // 打开场景
        private Scene SceneOpen(Scene s)
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                // scaleFactor is refreshed on every call, before the same-scene check, so it
                // tracks the current DPI even when nothing else changes.
                scaleFactor = 96.0 / graphics.DpiX;
            }
            if (mode == Mode.Scene && s == scene)           // 与上一个场景相同，不操作
                return scene;

            // HideMain sets mode to Nothing; mode is switched to Scene right after.
            HideMain();

            mode = Mode.Scene;
            scene = s;
            // The requested scene is saved as the last scene before the windows are switched.
            LocalConfig.SetLastScene((uint)s);

            // The device's cursor area is reset for the current screen layout before any scene
            // window opens.
            SpotReset();

            // Each case closes the other two scene windows before opening its own. An unknown
            // value closes all three while mode stays Scene.
            switch (s)
            {
                case Scene.Spotlight:
                    winMagnifier.SceneClose();
                    winLaser.SceneClose();
                    winSpotlight.SceneOpen(s);
                    break;
                case Scene.Magnifier:
                    winSpotlight.SceneClose();
                    winLaser.SceneClose();
                    winMagnifier.SceneOpen(s);
                    break;
                case Scene.Laser:
                    winSpotlight.SceneClose();
                    winMagnifier.SceneClose();
                    winLaser.SceneOpen(s);
                    break;
                default:
                    winSpotlight.SceneClose();
                    winMagnifier.SceneClose();
                    winLaser.SceneClose();
                    break;
            }

            return scene;
        }

        // 立即关闭场景
        public void SceneClose()
        {
            // Does nothing outside Scene mode, so callers can call it whenever they are unsure.
            if (mode != Mode.Scene)
                return;

            winSpotlight.SceneClose();
            winMagnifier.SceneClose();
            winLaser.SceneClose();

            mode = Mode.Nothing;

            // Topmost windows are restored before the device is notified. The argument false here
            // differs from the true passed when the dark screen or markup closes.
            RestoreTopMostApp();

            UsbHid.SceneClose(false);
        }

        // 显示主面板
        private void ShowMain()
        {
            // On the first launch, Config mode is forced so that something is shown. At normal
            // startup the mode is Nothing, so only the tray icon updates.
            if (this.firstLaunch)
                mode = Mode.Config;

            // The mode is captured before SceneClose, because SceneClose resets it to Nothing when
            // a scene was open.
            Mode saveMode = mode;

            SceneClose();

            bool isOpen = UsbHid.IsDeviceOpen();
            bool isInsert = UsbHid.IsDeviceInsert();

            TrayUpdate(isOpen, isInsert);

            // Callers that want a window shown (the tray handlers, Reopen) set mode to Config
            // first; a saved mode of Nothing shows neither window.
            if (saveMode != Mode.Nothing)
            {
                if (isOpen)
                {
                    winPrompt.Hide();
                    winMain.Show();
                    winMain.WindowState = WindowState.Normal;
                    // Activation goes through a Normal-priority Dispatcher.Invoke; Invoke still
                    // waits for the delegate to run before continuing.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        winMain.Activate();
                    }));
                    mode = Mode.Config;
                }
                else
                {
                    winMain.Hide();
                    winPrompt.Show();
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        winPrompt.Activate();
                    }));
                    mode = Mode.Prompt;
                }
            }
        }

        // 关闭所有窗口
        private void HideMain()
        {
            winMain.Hide();
            winPrompt.Hide();
            mode = Mode.Nothing;
        }

        // 开灯(展开)/关灯(聚光) true/false
        private void UpdateScale(bool Magnifier, Scene scene)
        {
            uint Scale_Value = 0;
            if (scene == Scene.Spotlight)
            {
                Scale_Value = LocalConfig.GetScaleLevelSpotlight();
            }
            else if (scene == Scene.Magnifier)
            {
                Scale_Value = LocalConfig.GetScaleLevelMagnifier();
            }
            else if (scene == Scene.Laser)
            {
                Scale_Value = LocalConfig.GetScaleLevelLaser();
            }
            else
            { 
                return;
            }

            // Growing caps at 100: a level plus one step that exceeds 100 is stored as 100.
            if (Magnifier)
            {
                Scale_Value += LocalConfig.HOLLOW_STEP;
                if (Scale_Value > 100)
                    Scale_Value = 100;
            }
            else
            {
                // Scale_Value is unsigned, so a level below one step is set to 0 directly instead
                // of being subtracted; subtracting would wrap around to a huge value.
                if (Scale_Value < LocalConfig.HOLLOW_STEP) 
                    Scale_Value = 0;
                else
                    Scale_Value -= LocalConfig.HOLLOW_STEP;
            }

            // The new level is saved before any window is updated, so it is kept even if the scene
            // closes.
            if (scene == Scene.Spotlight)
            {
                LocalConfig.SetScaleLevelSpotlight(Scale_Value);
            }
            else if (scene == Scene.Magnifier)
            {
                LocalConfig.SetScaleLevelMagnifier(Scale_Value);
            }
            else if (scene == Scene.Laser)
            {
                LocalConfig.SetScaleLevelLaser(Scale_Value);
            }

            switch (scene)
            {
                case Scene.Spotlight:
                    // For the spotlight, the main window also gets the level, alongside the
                    // spotlight window.
                    winMain.UpdateScale(Scale_Value);
                    winSpotlight.UpdateScale(Scale_Value);
                    break;
                case Scene.Magnifier:
                    winMagnifier.UpdateScale(Scale_Value);
                    break;
                case Scene.Laser:
                    winLaser.UpdateScale(Scale_Value);
                    break;
            }
        }
        // 屏幕变灰
        private void BlackScreen(bool enable, bool immediately, bool screenTimer, SHOW_MODE show_mode)
        {
            if (mode == Mode.Scene)
                SceneClose();

            if (selfMarkupEnabled)
            {
                Trace.WriteLine("显示设置改变退出全时标注模式");
                UsbHid.SelfMarkupQuit();
                selfMarkupEnabled = false;
                winSelfMarkup.SceneClose();
            }

            // The flag is set before the branches; one branch below clears it again.
            blackScreenEnabled = enable;

            if (enable == false)
            {
                UsbHid.BlackScreenQuit();
                winDark.SceneClose();

                RestoreTopMostApp();
                // The device is told the overlay closed, with true, after topmost windows are
                // restored.
                UsbHid.SceneClose(true);
            }
            else
            {
                // Other programs' topmost windows are demoted before any overlay appears, so the
                // dark window can sit above them.
                SaveTopMostApp();
                HideMain();

                // Neither immediately nor screenTimer means the request came from the device's
                // toggle.
                if (!immediately && !screenTimer)
                {
                    // When the saved option is on, the dark window opens without immediate or
                    // timer behaviour.
                    if (LocalConfig.GetPgndPressBlackscreen()) {
                        winDark.SceneOpen(false, false);
                    }
                        
                    else if (StaticMethods.GetActiveWindowTitle().StartsWith("PowerPoint"))
                    {
                        blackScreenEnabled = false;

                        NativeMethods.keybd_event(66, 0, 0, 0);
                        System.Threading.Thread.Sleep(2);
                        NativeMethods.keybd_event(66, 0, NativeMethods.KEYEVENTF_KEYUP, 0);
                    }
                }
                else
                {
                    // The QR display mode is set before SceneOpen so the window opens with it.
                    winDark.SetQrCodeShowMode(show_mode);
                    winDark.SceneOpen(immediately, screenTimer);
                }
            }
        }
        // 自定义标注
        private void SelfMarkup(uint wparam, uint lparam)
        {
            if (mode == Mode.Scene)
                SceneClose();

            // Markup and the dark screen are exclusive: the dark screen is turned off here. Its
            // demoted topmost windows are not restored at this point; the list is kept for the
            // markup session.
            if(blackScreenEnabled)
            {
                Trace.WriteLine("显示退出黑屏窗口");
                UsbHid.BlackScreenQuit();
                blackScreenEnabled = false;
                winDark.SceneClose();
            }

            if (wparam == 0)        // 关闭自定义标注
            {
                selfMarkupEnabled = false;

                UsbHid.SelfMarkupQuit();
                winSelfMarkup.SceneClose();

                // Closing markup restores topmost windows and reports the close to the device with
                // true, matching the dark screen's close path.
                RestoreTopMostApp();                        //恢复topmost窗口
                UsbHid.SceneClose(true);
            }
            else if (wparam == 1)   // 打开自定义标注
            {
                selfMarkupEnabled = true;
                // Topmost windows of other processes are demoted before markup opens. Windows
                // already demoted for a dark screen are skipped by the Contains check.
                SaveTopMostApp();
                HideMain();

                winSelfMarkup.SceneOpen(wparam, lparam);
            }
            else if (wparam == 2)   // 更改工具显示
            {
                winSelfMarkup.SceneOpen(wparam, lparam);
            }
        }
        /// <summary>
        /// Called when the device reports that the timer expired: the timer is switched off in
        /// config and the main window reconfigures and shows the alarm. The null-conditional calls
        /// tolerate a missing main window.
        /// </summary>
        private void UpdateAlarm()
        {
            LocalConfig.SetTimerEnable(false);
            winMain?.Reconfiguration(true);
            winMain?.AlarmTimerOver();
        }

        // 双屏转换系数
        private double GetTransformFactor()
        {
            List<Rect> screenRects = new List<Rect>();
            foreach (Screen screen in Screen.AllScreens)
            {
                screenRects.Add(new Rect(screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height));
            }

            // One screen or more than two screens always give a factor of 1.0.
            if (screenRects.Count != 2)
                return 1.0;

            double totalWidth = 0.0;
            double totalHeight = 0.0;
            Rect bounds = Rect.Empty;
            foreach (Rect rect in screenRects)
            {
                totalWidth += rect.Width;
                totalHeight += rect.Height;
                // Rect.Empty unioned with the first rect becomes that rect, so bounds ends as the
                // box around both screens.
                bounds.Union(rect);
            }

            Rect[] rects = screenRects.ToArray();
            // The union is wider than the two widths added together only when the screens sit side
            // by side with a horizontal gap. Screens stacked vertically make the union narrower
            // than the sum.
            if (bounds.Width > totalWidth)
            {
                if (rects[0].X < rects[1].X)
                    return (rects[1].X - rects[0].X) / rects[0].Width;
                return (rects[0].X - rects[1].X) / rects[1].Width;
            }
            // The same test on the vertical axis, for screens stacked with a gap.
            if (bounds.Height > totalHeight)
            {
                if (rects[0].Y < rects[1].Y)
                    return (rects[1].Y - rects[0].Y) / rects[0].Height;
                return (rects[0].Y - rects[1].Y) / rects[1].Height;
            }
            return 1.0;
        }

        // 多屏统一重置光标区域
        private void SpotResetUniform()
        {
            double factor = 0.0;
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                // For example, 96 DPI gives 1.0 and 144 DPI gives about 0.667.
                factor = 96.0 / graphics.DpiX;
            }

            NativeMethods.POINT cursor;
            NativeMethods.GetCursorPos(out cursor);
            System.Windows.Point mouse = new System.Windows.Point(cursor.X, cursor.Y);

            List<Rect> screenRects = new List<Rect>();
            Rect bounds = Rect.Empty;
            foreach (Screen screen in Screen.AllScreens)
            {
                Rect screenRect = new Rect(screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height);
                bounds.Union(screenRect);
                screenRects.Add(screenRect);
                // windowRect only feeds the console output; UsbHid gets the unscaled screen
                // rectangles.
                Rect windowRect = new Rect(screen.Bounds.X * factor, screen.Bounds.Y * factor, screen.Bounds.Width * factor, screen.Bounds.Height * factor);
                Console.WriteLine(string.Format("屏幕：{0} 窗口：{1}", screenRect, windowRect));
            }

            Console.WriteLine(string.Format("鼠标移动范围: {0} 转换系数: {1} 鼠标位置 {2}", bounds, factor, mouse));
            UsbHid.SpotReset(bounds, screenRects, mouse, factor);
        }

        // 重置光标区域
        private void SpotReset()
        {
            Screen[] screens = Screen.AllScreens;
            if (screens.Count() > 2)
            {
                SpotResetUniform();
                return;
            }

            double dpiFactor = 0.0;
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                dpiFactor = 96.0 / graphics.DpiX;
            }

            double transform = GetTransformFactor();
            NativeMethods.POINT cursor;
            NativeMethods.GetCursorPos(out cursor);
            // The cursor position is converted to DPI-scaled units so that it matches the
            // rectangles built below.
            System.Windows.Point mouse = new System.Windows.Point(dpiFactor * cursor.X, dpiFactor * cursor.Y);
            bool mouseMapped = false;

            List<Rect> screenRects = new List<Rect>();
            Rect bounds = Rect.Empty;
            foreach (Screen screen in screens)
            {
                // scaledRect keeps the scaled origin but multiplies width and height by the
                // transform; screenRect is the untransformed area, used only for hit-testing the
                // cursor.
                Rect scaledRect = new Rect(screen.Bounds.X * dpiFactor, screen.Bounds.Y * dpiFactor, screen.Bounds.Width * dpiFactor * transform, screen.Bounds.Height * dpiFactor * transform);
                Rect screenRect = new Rect(screen.Bounds.X * dpiFactor, screen.Bounds.Y * dpiFactor, screen.Bounds.Width * dpiFactor, screen.Bounds.Height * dpiFactor);
                // The cursor is remapped only in the first screen that contains it. Its offset
                // from that screen's origin is multiplied by the transform. Example: transform
                // 1.25 and the cursor 100 units right of the origin maps to 125 units right.
                if (!mouseMapped && screenRect.Contains(mouse))
                {
                    mouse.X = (mouse.X - screenRect.X) * transform + screenRect.X;
                    mouse.Y = (mouse.Y - screenRect.Y) * transform + screenRect.Y;
                    mouseMapped = true;
                }
                bounds.Union(scaledRect);
                screenRects.Add(scaledRect);
            }

            // The transform factor itself is passed to UsbHid, not the DPI factor as in
            // SpotResetUniform.
            UsbHid.SpotReset(bounds, screenRects, mouse, transform);
        }
        #endregion

        /// <summary>
        /// 点击屏幕图标开启计时器功能
        /// </summary>
        public void OpenScreenTimer()
        {
            // A screen-timer request opens the dark window even when the device toggle would have
            // sent a key instead, because screenTimer is true.
            BlackScreen(enable:true, immediately:false, screenTimer:true, show_mode:SHOW_MODE.SHOWMODE_NONE);
        }

        #region 设备消息回调函数

        // 设备 HID 集中消息回调
        public void NotifyMessage(HidMessage msg, uint wparam, uint lparam)
        {
            if (isInited == false)
                return;

            if (msg == HidMessage.SCENE)
            {
                // Scene messages: wparam 0 refreshes an open scene, 1 opens the scene given in
                // lparam, 2 closes.
                if (wparam == 0)                                // 场景动作
                {
                    if (mode == Mode.Scene && SceneRefresh != null) {
                        SceneRefresh(this, null);
                    }
                }
                else if (wparam == 1)                           // 打开场景
                {
                    // Opening a scene is refused with a message box when the connected product is
                    // disabled by the authorization check.
                    if(this.Author_CurTypeIsDisabled())
                    {
                        MessageBox.Show("AU type error, please contact the developer");
                        return;
                    }
                    // lparam is cast directly to Scene; a value that matches no case ends up in
                    // SceneOpen's default branch.
                    Scene s = (Scene)lparam;
                    SceneOpen(s);
                }
                else if (wparam == 2)                           // 关闭场景
                {
                    SceneClose();
                }
            }
            else if (msg == HidMessage.ALARM)                   // 设备计时到点
            {
                UpdateAlarm();
            }
            else if (msg == HidMessage.CONNECT)                 // 设备连接状态改变
            {

                // wparam 1 means the device's logical connection opened. If the prompt window was
                // showing, ShowMain now finds the device open and switches to the main window.
                if (wparam == 1)                                // 设备逻辑连接打开
                {
                    if (mode == Mode.Prompt)
                        ShowMain();

                    TrayUpdate(true, true);
                    winMain.AntiLossEnable(false);
                }
                else                                            // 设备逻辑连接关闭
                {
                    // On disconnect, a visible main window is re-run through ShowMain, which swaps
                    // it for the prompt, and an open scene is closed. Anti-loss is then enabled
                    // and an open microphone is stopped.
                    if (mode == Mode.Config && winMain.Visibility == Visibility.Visible)
                        ShowMain();
                    else if (mode == Mode.Scene)
                        SceneClose();

                    TrayUpdate(false, true);
                    winMain.AntiLossEnable(true);

                    if (MicrophoneIsOpen)
                    {
                        MicrophoneIsOpen = false;
                        recandplay.Stop();

                        winMain.EnableMainWndAudioSettings(true);
                    }
                }
            }
            else if (msg == HidMessage.PLUG)                    // 设备插拔信号
            {
                // wparam 0 means the receiver was unplugged. The tray shows the no-dongle text and
                // anti-loss is turned off. A plug-in only updates the tray text.
                if (wparam == 0)                                // 设备拔出
                {
                    if (mode == Mode.Config && winMain.Visibility == Visibility.Visible)
                        ShowMain();
                    else if (mode == Mode.Scene)
                        SceneClose();

                    TrayUpdate(false, false);
                    winMain.AntiLossEnable(false);

                }
                else
                    TrayUpdate(false, true);
            }
            else if (msg == HidMessage.LOWPOWER)                // 电池弹出低电量提示窗口
            {
                // The low-power popup only appears when wparam is 1; the device status is
                // refreshed for every LOWPOWER message.
                if (wparam == 1)
                {
                    winFly.Popup(lparam);
                }
                //更新信息
                winMain.UpdateDeviceStatus();
            }
            else if (msg == HidMessage.ZOOM)                    // 放大/缩小
            {
                if (mode == Mode.Scene)
                {
                    // wparam 0 grows the current scene's level and any other value shrinks it;
                    // this does nothing outside a scene.
                    UpdateScale(wparam == 0 ? true : false, scene);
                }
            }
            else if (msg == HidMessage.BLACKSCREEN)             // 黑屏
            {
                // Each BLACKSCREEN message toggles the dark screen from its current flag, through
                // the device-toggle path of BlackScreen.
                bool enable = !blackScreenEnabled;
                BlackScreen(enable, false, false, SHOW_MODE.SHOWMODE_NONE);
            }
            else if (msg == HidMessage.SELFMARKUP)              // 全时标注
            {
                SelfMarkup(wparam, lparam);
            }
            else if (msg == HidMessage.REFRESH_SPEAKER)         // 刷新扬声器
            {
                winMain.Speaker_Refresh();
            }
            else if (msg == HidMessage.REINIT_SPEAKER)          // 重置扬声器
            {
                recandplay.Reinit_Speaker();
            }
            else if (msg == HidMessage.MIC_OPEN)                // 开启麦克风
            {
                // wparam 0 stops the microphone if this code started it; any other wparam starts
                // it with lparam unless it is already open.
                if (wparam == 0)
                {
                    if (MicrophoneIsOpen)
                    {
                        MicrophoneIsOpen = false;
                        recandplay.Stop();

                        winMain.EnableMainWndAudioSettings(true);
                    }
                }
                else
                {
                    if (!MicrophoneIsOpen)
                    {
                        if(author.Author_AudioIsEnable)
                        {
                            // The result of Start is stored in MicrophoneIsOpen, so a failed start
                            // leaves the flag false and the main window's audio settings stay
                            // enabled.
                            if ((MicrophoneIsOpen = recandplay.Start(lparam)))
                            {
                                winMain.EnableMainWndAudioSettings(false);
                                // On the very first successful microphone start, the main window
                                // opens on its audio tab; the config flag makes this happen once.
                                if (LocalConfig.GetFirstMicopen())
                                {
                                    LocalConfig.SetFirstMicopen(false);
                                    winMain.tabControl.SelectedItem = winMain.tabpageAudio;
                                    winMain.Show();
                                }
                            }
                        }else
                        {
                            MessageBox.Show("AU audio error, code: audio_0002");
                        }
                    }
                }
            }
            else if (msg == HidMessage.IDINFO)                  // 返回机型/固件信息
            {

                // lparam carries the product type and firmware information. The main window takes
                // it, reconfigures, and syncs its QR data.
                winMain?.SetProductTypeAndFirm(lparam);

                winMain?.Reconfiguration(false);
                winMain?.QrSync();

                // The help is shown only on the first device connection recorded in config.
                if (LocalConfig.GetFirstConnect())
                {
                    LocalConfig.SetFirstConnect(false);
                    winMain.ShowHelp();
                }
            }
            else if (msg == HidMessage.REGETCUTOMERKEY)
            {
                winMain?.ReconfigCustomKey();
            }
        }

        #endregion

        #region 全局钩子消息回调

        // 键盘钩子
        private void HookKeyDown(object sender, KeyboardHook.HookEventArgs e)
        {
            KeyboardHook.VKeys key = e.Key;

            // Every key press, including the shortcut and Ctrl keys, ends the dark screen before
            // anything else runs.
            if (blackScreenEnabled)
            {
                Trace.WriteLine("任意键键退出黑屏");
                UsbHid.BlackScreenQuit();
                blackScreenEnabled = false;
                this.winDark.SceneClose();
                RestoreTopMostApp();
            }
            
            // A Ctrl key down only sets the flag and returns, so Ctrl itself never reaches the
            // markup window or KeyDownHook.
            if(key == KeyboardHook.VKeys.LCONTROL || key == KeyboardHook.VKeys.RCONTROL)
            {
                this.bCtrlPress = true;
                return;
            }

            // Ctrl+F22 toggles full-time markup, but only while the device is both open and
            // inserted. isKeydown blocks auto-repeat until a key is released.
            if(bCtrlPress == true && key == KeyboardHook.VKeys.F22)        //电子白板
            {
                if (UsbHid.IsDeviceOpen() && UsbHid.IsDeviceInsert())
                {
                    if (isKeydown)
                        return;
                    isKeydown = true;
                    if (selfMarkupEnabled)
                    {
                        //退出全时标注模式，恢复模式
                        SelfMarkup(0, 0);
                        selfMarkupEnabled = false;
                        UsbHid.SelfMarkupQuit();
                        Trace.WriteLine(string.Format("退出电子白板"));
                        return;
                    }
                    Trace.WriteLine(string.Format("进入电子白板"));
                    // Opening through the shortcut passes 1 as both wparam and lparam, then tells
                    // the device that markup was entered.
                    SelfMarkup(1, 1);
                    selfMarkupEnabled = true;
                    UsbHid.SelfMarkupEnter();
                }
                return;
            }

            // Ctrl+F21 has two behaviours. If the timer is off, the settings dialog opens modally;
            // if the user accepts, the timer starts as a floating window or as the screen timer,
            // depending on config. If the timer is already on, it is switched off and any floating
            // timer window is closed.
            if (bCtrlPress == true && key == KeyboardHook.VKeys.F21)                            //倒计时
            {
                if (UsbHid.IsDeviceOpen() && UsbHid.IsDeviceInsert())
                {
                    if (isKeydown)
                        return;
                    isKeydown = true;
                    // winTimerSetting is non-null only while the modal dialog is open; it is reset
                    // to null after the dialog returns.
                    if (winTimerSetting == null)
                    {
                        if(LocalConfig.GetTimerEnable(true) == false)
                        {
                            winTimerSetting = new TimerSettings();
                            if (winTimerSetting.ShowDialog() == true)
                            {
                                this.winMain.TimerRefresh();
                                if (LocalConfig.GetFloatTimerEnable())
                                {
                                    this.winMain.winTimer?.WindowShow();
                                }
                                else
                                {
                                    ((App)Application.Current).OpenScreenTimer();
                                }
                            }
                                
                            winTimerSetting = null;
                        }else
                        {
                            LocalConfig.SetTimerEnable(false);
                            this.winMain.TimerRefresh();
                            if (LocalConfig.GetFloatTimerEnable())
                            {
                                this.winMain.winTimer?.WindowClose();
                            }
                        }
                    }
                }
                return;
            }
            else if (key != KeyboardHook.VKeys.ESCAPE)
            {
                // Every key other than Escape, including Ctrl+F21 or Ctrl+F22 without a device,
                // stops here after being forwarded to an open markup window.
                if (winSelfMarkup?.isOpen == true)
                {
                    winSelfMarkup.Keydown(key);
                }
                return;
            }

            if (mode == Mode.Scene)                         // 场景隐藏
            {
                Trace.WriteLine("任意键键退出场景");
                SceneClose();
                return;
            }

            // Markup state is only cleared when the markup window reports that it actually closed
            // on Escape.
            if (selfMarkupEnabled)                          // 自定义标注隐藏
            {
                if (winSelfMarkup.SceneClose())
                {
                    Trace.WriteLine("任意键键退出全时标注模式");
                    UsbHid.SelfMarkupQuit();
                    selfMarkupEnabled = false;
                    RestoreTopMostApp();
                }
            }
            else
                KeyDownHook?.Invoke(this, e);
        }
        /// <summary>
        /// Releasing any key clears the repeat guard; only Ctrl releases clear bCtrlPress. The
        /// markup window and KeyUpHook see every release.
        /// </summary>
        private void HookKeyUp(object sender, KeyboardHook.HookEventArgs e)
        {
            isKeydown = false;
            var key = e.Key;
            if (key == KeyboardHook.VKeys.LCONTROL || key == KeyboardHook.VKeys.RCONTROL)
                this.bCtrlPress = false;

            if (winSelfMarkup?.isOpen == true)
            {
                winSelfMarkup.HaveKeyup();
            }

            KeyUpHook?.Invoke(this, e);
        }

        // 鼠标钩子
        void HookMouseLButtonDown(MouseHook.MSLLHOOKSTRUCT mouseStruct)
        {
            if (mode == Mode.Scene)
            {
                uint ctrlMode = LocalConfig.GetDigitalLaserControlMode();
                if (ctrlMode == (uint)DIGITALLASER_CTRL_MODE.DIGITALLASER_CTRL_GESTURE)
                {
                    Trace.WriteLine("鼠标点击退出场景");
                    SceneClose();
                }
            }
            else if(blackScreenEnabled)
            {
                Trace.WriteLine("鼠标点击退出黑屏");
                UsbHid.BlackScreenQuit();
                blackScreenEnabled = false;
                this.winDark.SceneClose();
                RestoreTopMostApp();
            }
        }
        /// <summary>
        /// Mouse movement refreshes an open scene only in touch control mode, by raising
        /// SceneRefresh.
        /// </summary>
        void HookMouseMove(MouseHook.MSLLHOOKSTRUCT mouseStruct)
        {
            uint ctrlMode = LocalConfig.GetDigitalLaserControlMode();
            if (ctrlMode == (uint)DIGITALLASER_CTRL_MODE.DIGITALLASER_CTRL_TOUCH)
            {
                if (mode == Mode.Scene && SceneRefresh != null)
                    SceneRefresh(this, null);
            }
        }

        #endregion

        #region 任务栏图标

        /// <summary>
        /// Builds the tray icon and its menu. The top level has Open, the other-settings submenu
        /// (auto-start and start-on-receiver-insert), Update, Delete and Exit, with separators. The
        /// check marks come from config.
        /// </summary>
        private void InitialTray()
        {
            StreamResourceInfo icon = GetResourceStream(new Uri("/Resources/PlugIn.ico", UriKind.Relative));

            notifyIcon = new NotifyIcon();
            notifyIcon.Text = StaticMethods.GetResource("ApplicationName");
            notifyIcon.Icon = new Icon(icon.Stream);
            notifyIcon.Visible = true;
            notifyIcon.BalloonTipText = StaticMethods.GetResource("TrayBalloonTip");
            // The balloon tip is shown once when the tray icon is created.
            notifyIcon.ShowBalloonTip(3);
            notifyIcon.MouseClick += TrayClick;

            // The icon is replaced immediately by TrayUpdate to match the current device state.
            TrayUpdate(UsbHid.IsDeviceOpen(), UsbHid.IsDeviceInsert());

            // 创建右键菜单项
            System.Windows.Forms.ToolStripMenuItem menuItemOpen = new System.Windows.Forms.ToolStripMenuItem(StaticMethods.GetResource("TrayOpen"));
            menuItemOpen.Click += TrayMenuOpenClick;
            System.Windows.Forms.ToolStripMenuItem menuItemExit = new System.Windows.Forms.ToolStripMenuItem(StaticMethods.GetResource("TrayExit"));
            menuItemExit.Click += TrayMenuExitClick;
            System.Windows.Forms.ToolStripMenuItem menuOtherConfig = new System.Windows.Forms.ToolStripMenuItem(StaticMethods.GetResource("OtherConfig"));
            System.Windows.Forms.ToolStripMenuItem menuItemUpdate = new System.Windows.Forms.ToolStripMenuItem(StaticMethods.GetResource("TrayUpdate"));
            menuItemUpdate.Click += TrayMenuUpdateSoftwareClick;
            System.Windows.Forms.ToolStripMenuItem menuItemDeleteProgram = new System.Windows.Forms.ToolStripMenuItem(StaticMethods.GetResource("DeleteProgram"));
            menuItemDeleteProgram.Click += this.DeleteProgramClick;

            //添加开机自启项
            MenuAutoStart = new System.Windows.Forms.ToolStripMenuItem(StaticMethods.GetResource("PromptAutoStart"));
            MenuAutoStart.Click += AutoStartClick;
            if(LocalConfig.GetAutoStart())
                MenuAutoStart.Checked = true;
            else
                MenuAutoStart.Checked = false;

            //USB接收器插入自动启动
            MenuDeviceInsertAutoStart = new System.Windows.Forms.ToolStripMenuItem(StaticMethods.GetResource("DeviceInsertAutoStart"));
            MenuDeviceInsertAutoStart.Click += DeviceInsertAutoStartClick;
            if (LocalConfig.GetDeviceInsertAutoStart())
                MenuDeviceInsertAutoStart.Checked = true;
            else
                MenuDeviceInsertAutoStart.Checked = false;

            menuOtherConfig.DropDownItems.Add(MenuAutoStart);
            menuOtherConfig.DropDownItems.Add(MenuDeviceInsertAutoStart);

            notifyIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            notifyIcon.ContextMenuStrip.Items.Add(menuItemOpen);
            // Adding the text "-" to a ContextMenuStrip creates a separator item.
            notifyIcon.ContextMenuStrip.Items.Add("-");
            notifyIcon.ContextMenuStrip.Items.Add(menuOtherConfig);
            notifyIcon.ContextMenuStrip.Items.Add(menuItemUpdate);
            notifyIcon.ContextMenuStrip.Items.Add(menuItemDeleteProgram);
            notifyIcon.ContextMenuStrip.Items.Add("-");
            notifyIcon.ContextMenuStrip.Items.Add(menuItemExit);
        }

        /// <summary>
        /// Makes the main window visible, then sets Config mode so that ShowMain shows the main or
        /// prompt window depending on whether the device is open.
        /// </summary>
        private void TrayMenuOpenClick(object sender, EventArgs e)
        {
            if(this.winMain.Visibility == Visibility.Hidden)
            {
                winMain.Show();
            }
            
            winMain.Activate();

            winMain.Visibility = Visibility.Visible;
            mode = Mode.Config;
            ShowMain();
        }
        /// <summary>
        /// Opens the target held in the named string resource through the shell.
        /// </summary>
        private void TechnicalSupportClick(object sender,EventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo(StaticMethods.GetResource("HyperLinkDownload")));
        }
        /// <summary>
        /// The menu toggles the saved setting. Only turning it off asks for confirmation, and
        /// Cancel leaves both the setting and the check mark unchanged.
        /// </summary>
        private void DeviceInsertAutoStartClick(object sender, EventArgs e)
        {
            bool enable = LocalConfig.GetDeviceInsertAutoStart();
            enable = !enable;
            if(enable == false)
            {
                MSGBOX_RET? box = MsgWnd.Show("MessageTitleWarning", "MakesuretoCloseDeviceInsertAutoStart",
                       MSG_ICON_TYPE.MSG_ICON_WARNING, MSGBOX_BTN.MSG_BTN_OKCANCEL);
                if (box == MSGBOX_RET.MSGBOX_RET_CANCEL)
                    return;
            }

            LocalConfig.SetDeviceInsertAutoStart(enable);

            if (enable == true)
                MenuDeviceInsertAutoStart.Checked = true;
            else
                MenuDeviceInsertAutoStart.Checked = false;

            Trace.WriteLine(string.Format("USB接收器插入自动启动: {0}", enable ? "开" : "关"));
        }
        /// <summary>
        /// The flipped value is saved before SetAutoStart runs. If SetAutoStart fails, the check
        /// mark is left as it was while the saved setting keeps the new value.
        /// </summary>
        private void AutoStartClick(object sender, EventArgs e)
        {
            bool enable = LocalConfig.GetAutoStart();
            enable = !enable;
            LocalConfig.SetAutoStart(enable);

            if (SetAutoStart(enable) == false)
            {
                Trace.WriteLine(string.Format("设置自动启动: {0}，出错放弃", enable ? "开" : "关"));
                return;
            }

            if (enable == true)
                MenuAutoStart.Checked = true;
            else
                MenuAutoStart.Checked = false;

            Trace.WriteLine(string.Format("自动启动: {0}", enable ? "开" : "关"));
        }

        /// <summary>
        /// DeleteWindow.ShowWnd returns 0 for cancel. Any other value clears the registry entries
        /// and auto-start; 2 also turns off start-on-insert. A batch file is then written and
        /// started to delete the executable and its two hidden libraries, the desktop shortcut is
        /// removed, and the application shuts down.
        /// </summary>
        private void DeleteProgramClick(object sender, EventArgs e)
        {
            int delete_mode = DeleteWindow.ShowWnd();
            if (delete_mode == 0)
                return;

            LocalConfig.ClearMyRegisters();
            if(delete_mode == 2)
                LocalConfig.SetDeviceInsertAutoStart(false);

            SetAutoStart(false);
            string appPath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            string cmdPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + Assembly.GetExecutingAssembly().GetName().Name + @"\deleteprogram.bat";
            // folderPath keeps the trailing backslash, so file names can be appended directly.
            string folderPath = appPath.Substring(0, appPath.LastIndexOf(@"\") + 1);
            using (FileStream fs = new FileStream(cmdPath, FileMode.Create))
            {
                // The script runs four ping commands before the del commands, so the deletes run
                // after a pause rather than immediately.
                string cmdStr = "@echo off\r\nping -n 2 127.0 > nul\r\n" +
                                              "\r\nping -n 2 127.0 > nul\r\n" +
                                              "\r\nping -n 2 127.0 > nul\r\n" +
                                              "\r\nping -n 2 127.0 > nul\r\n" +
                                              "del \"";
                byte[] bytes = Encoding.Default.GetBytes(cmdStr);
                fs.Write(bytes, 0, bytes.Length);

                bytes = Encoding.Default.GetBytes(appPath);
                fs.Write(bytes, 0, bytes.Length);
                // The two libraries are hidden files, so their del commands use the /a:H switch.
                bytes = Encoding.Default.GetBytes("\"\r\ndel /a:H \"");

                fs.Write(bytes, 0, bytes.Length);
                bytes = Encoding.Default.GetBytes(folderPath + "denoise2.dll\"\r\ndel /a:H \"");
                fs.Write(bytes, 0, bytes.Length);

                bytes = Encoding.Default.GetBytes(folderPath + "NAudio.dll\"");
                fs.Write(bytes, 0, bytes.Length);

                bytes = Encoding.Default.GetBytes("\r\n@echo on\r\nexit\r\n");
                fs.Write(bytes, 0, bytes.Length);
                fs.Close();

                // The batch runs in the local work folder with the argument "10". Shutdown is
                // called after it starts, and the executable's delete line runs after the pings.
                Process p = new Process();
                p.StartInfo.WorkingDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + Assembly.GetExecutingAssembly().GetName().Name;
                p.StartInfo.FileName = cmdPath;
                p.StartInfo.Arguments = "10";
                p.Start();
            }

            string desktopPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string quickName = StaticMethods.GetResource("ApplicationName");
            File.Delete(desktopPath + "\\" + quickName + ".lnk");
            Application.Current.Shutdown();
        }
        /// <summary>
        /// The tray icon is disposed before Shutdown; with explicit shutdown mode, this and
        /// DeleteProgramClick are the ways the application ends.
        /// </summary>
        private void TrayMenuExitClick(object sender, EventArgs e)
        {
            notifyIcon.Dispose();
            notifyIcon = null;
            Application.Current.Shutdown();
        }

        private void TrayMenuUpdateSoftwareClick(object sender, EventArgs e)
        {
            winMain.UpdateSoftware();
        }

        /// <summary>
        /// Opens the target held in the named string resource through the shell.
        /// </summary>
        private void TrayMenuOpenTmall(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo(StaticMethods.GetResource("url_TmallStore")));
        }

        /// <summary>
        /// Opens the target held in the named string resource through the shell.
        /// </summary>
        private void TrayMenuOpenJD(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo(StaticMethods.GetResource("url_JDStore")));
        }

        /// <summary>
        /// Only a left click opens the main or prompt window; a right click leaves the context menu
        /// to the NotifyIcon.
        /// </summary>
        private void TrayClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                mode = Mode.Config;
                ShowMain();
            }
        }

        /// <summary>
        /// ready selects the plugged-in icon and plain title. Otherwise the unplugged icon is used,
        /// and the title says no connection when dongle is true or no receiver when it is false.
        /// </summary>
        private void TrayUpdate(bool ready, bool dongle)
        {
            if (ready)
            {
                StreamResourceInfo icon = GetResourceStream(new Uri("/Resources/PlugIn.ico", UriKind.Relative));
                notifyIcon.Icon = new System.Drawing.Icon(icon.Stream);

                notifyIcon.Text = StaticMethods.GetResource("ApplicationName");
            }
            else
            {
                StreamResourceInfo icon = GetResourceStream(new Uri("/Resources/UnPlug.ico", UriKind.Relative));
                notifyIcon.Icon = new System.Drawing.Icon(icon.Stream);

                if (dongle)
                    notifyIcon.Text = StaticMethods.GetResource("ApplicationName") + "(" + StaticMethods.GetResource("HidNoConnect") + ")";
                else
                    notifyIcon.Text = StaticMethods.GetResource("ApplicationName") + "(" + StaticMethods.GetResource("HidNoDongle") + ")";
            }
        }

        #endregion

        #region 启动项函数

        /// <summary>
        /// Compares the executable's path root with each removable drive's name. For example, a
        /// program at E:\app\x.exe has the root E:\, which matches a removable drive named E:\.
        /// </summary>
        private bool IsProgramOnRemovable()
        {
            var valueRoot = Path.GetPathRoot(appAllPath);

            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (DriveInfo d in allDrives)
            {
                if (d.DriveType == DriveType.Removable && d.Name == valueRoot)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the assembly-named folder under LocalApplicationData, creating it if needed,
        /// without a trailing backslash. It does not change the current directory.
        /// </summary>
        private string Program_SetCurrentWorkPath()
        {
            string curWorkDir = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToString();
            curWorkDir = curWorkDir + @"\";
            curWorkDir += Assembly.GetExecutingAssembly().GetName().Name;

            if (!System.IO.Directory.Exists(curWorkDir))
            {
                Directory.CreateDirectory(curWorkDir);
            }
            return curWorkDir;
        }

        /// <summary>
        /// Copies the executable into the work folder when the desktop shortcut or the copy is
        /// missing, and records the copy's path in copyFilePath. With restart true, it also
        /// switches to that folder, starts the copy, and exits. Failures are only written to the
        /// console.
        /// </summary>
        private void ProgramSetup(bool restart)
        {
            string curWorkDir = Program_SetCurrentWorkPath();

            try
            {
                curWorkDir = curWorkDir + "\\" + Path.GetFileName(appAllPath);
                string quickName = StaticMethods.GetResource("ApplicationName");
                string desktopPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                desktopPath = desktopPath + @"\";
                // Any existing desktop shortcut is deleted before copying, so
                // CreateDesktopShortcut can later recreate it pointing at the copy.
                if (File.Exists(desktopPath + quickName + ".lnk") == false || File.Exists(curWorkDir) == false)
                {
                    if (File.Exists(desktopPath + quickName + ".lnk"))
                        File.Delete(desktopPath + quickName + ".lnk");
                    System.IO.File.Copy(appAllPath, curWorkDir, true);
                    Trace.WriteLine(string.Format("复制可执行文件到以下目录: {0}", curWorkDir));
                }
                // copyFilePath is set even when no copy was needed because one already existed.
                this.copyFilePath = curWorkDir;
                if (restart)
                {
                    string workDir = curWorkDir.Substring(0, curWorkDir.LastIndexOf(@"\") + 1);
                    Trace.WriteLine(string.Format("复制到新的工作目录: {0}", workDir));
                    System.IO.Directory.SetCurrentDirectory(workDir);
                    Trace.WriteLine(string.Format("启动复制程序: {0}", curWorkDir));

                    // The 100 ms sleep runs between starting the copy and exiting this process;
                    // the new process is not waited for beyond that.
                    Process.Start(curWorkDir);
                    System.Threading.Thread.Sleep(100);
                    System.Environment.Exit(1);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("安装应用失败: {0}", e.Message.ToString()));
            }
        }

        /// <summary>
        /// Writes an embedded resource to the relative filename in the current directory and marks
        /// it hidden. This happens when coverold is true or the file does not exist. Errors are
        /// logged and shown, but not rethrown.
        /// </summary>
        private void ReleaseDllFromResource(bool coverold, string resourcename, string filename)
        {
            string workDir = Environment.CurrentDirectory;

            if (coverold || File.Exists(filename) == false)
            {
                System.Console.WriteLine(string.Format("开始释放dll到目录:{0}", workDir));
                StreamResourceInfo resource_info = Application.GetResourceStream(new Uri(StaticMethods.GetResourceUri(resourcename), UriKind.RelativeOrAbsolute));

                try
                {
                    using (FileStream fs = new FileStream(filename, FileMode.Create))
                    {
                        System.Console.WriteLine(string.Format("create file:{0} success", filename));
                        // The whole resource is read into one buffer sized from the stream length.
                        byte[] bytes = new byte[resource_info.Stream.Length];
                        resource_info.Stream.Read(bytes, 0, bytes.Length);

                        //回到流文件的初始位置以便下次使用
                        resource_info.Stream.Seek(0, SeekOrigin.Begin);

                        //添加隐藏文件
                        fs.Write(bytes, 0, (int)resource_info.Stream.Length);
                        fs.Close();
                        // The attribute is set after the FileStream is closed, so the file is
                        // complete before it is hidden.
                        File.SetAttributes(filename, FileAttributes.Hidden);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(string.Format("ReleaseDllFromResource失败: {0}", e.Message.ToString()));
                    MessageBox.Show(e.Message);
                }
            }
        }
        /// <summary>
        /// 快捷名称
        /// </summary>
        private string QuickName { get { return StaticMethods.GetResource("ApplicationName"); } }
        /// <summary>
        /// 快捷描述
        /// </summary>
        private string QuickDescription { get { return StaticMethods.GetResource("ApplicationDescription"); } }

        /// <summary>
        /// 获取系统自启动路径,由于注册表自启动路径不能锁定用户限制性等操作，利用此自启动快捷方式是最好方式
        /// </summary>
        private string systemStartPath
        {
            // Uses the current user's Startup folder. If the system reports none, a path is built
            // from the user name instead.
            get
            {
                //以：当前用户\开始菜单\程序\启动。指定的文件夹路径
                var path = System.Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                if (string.IsNullOrEmpty(path))
                {
                    path = "C:\\Users\\" + System.Environment.UserName + "\\AppData\\Roaming\\Microsoft\\Windows\\Start Menu\\Programs\\Startup";
                }
                return path;
            }
        }
        /// <summary>
        /// 软件全路径
        /// </summary>
        private string appAllPath { get { return System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName; } }

        //创建桌面快速启动项
        public bool CreateDesktopShortcut(bool open)
        {
            string quickName;
            string workDir = Path.GetDirectoryName(appAllPath);
            quickName = StaticMethods.GetResource("ApplicationName");
            //开始创建
            try
            {
                string desktopPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // workDir comes from GetDirectoryName and has no trailing separator, so it can be
                // compared directly with the desktop path.
                if(workDir == desktopPath)
                    return false;
                desktopPath = desktopPath + @"\";
                if (this.IsProgramOnRemovable() == false)
                {
                    if (File.Exists(desktopPath + quickName + ".lnk") == false)
                    {
                        IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                        IWshRuntimeLibrary.IWshShortcut quick = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(desktopPath + quickName + ".lnk");
                        quick.TargetPath = appAllPath;
                        // In this branch the working directory is the process's current directory,
                        // not the executable's folder.
                        quick.WorkingDirectory = System.Environment.CurrentDirectory;
                        quick.WindowStyle = 1;
                        quick.Description = System.IO.Path.GetFileNameWithoutExtension(appAllPath);
                        quick.IconLocation = appAllPath;
                        quick.Arguments = "";
                        quick.Save();
                    }
                }
                else
                {
                    if(File.Exists(desktopPath + quickName + ".lnk") == false)
                    {
                        IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                        IWshRuntimeLibrary.IWshShortcut quick = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(desktopPath + quickName + ".lnk");
                        quick.TargetPath = copyFilePath;
                        quick.WorkingDirectory = Path.GetDirectoryName(copyFilePath);
                        quick.WindowStyle = 1;
                        quick.Description = System.IO.Path.GetFileNameWithoutExtension(copyFilePath);
                        quick.IconLocation = copyFilePath;
                        quick.Arguments = "";
                        quick.Save();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 桌面路径
        /// </summary>
        private string desktopPath
        {
            // Uses DesktopDirectory, while the methods above read Desktop.
            get
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            }
        }

        /// <summary>
        /// 设置自启动
        /// </summary>
        /// <param name="onOff">是否设置自启动</param>
        /// <returns></returns>
        public bool SetAutoStart(bool onOff = true)
        {
            try
            {
                if (onOff)
                {
                    #region 设置自启动
                    //存在文件夹的情况下一定要检测文件夹存在；不存在去创建，因为一定是要存在的
                    var directory = systemStartPath;
                    if (!System.IO.Directory.Exists(directory))
                    {
                        System.IO.Directory.CreateDirectory(directory);
                    }
                    //如果存在自启动快捷方式，以防止重复的创建出来；则首先去删除，然后统一一个存在的
                    var reslut = GetQuickFromFolder(systemStartPath, appAllPath);
                    // The first matching shortcut found is kept and the rest are deleted.
                    if (reslut.Count >= 2)
                    {
                        for (int i = 1; i < reslut.Count; i++)
                        {
                            DeleteFile(reslut[i]);
                        }
                    }
                    else if (reslut.Count < 1)
                    {
                        // A new shortcut targets the running executable, or the local copy when
                        // the program is on a removable drive.
                        if (!IsProgramOnRemovable())
                        {
                            CreateShortcut(systemStartPath, QuickName, appAllPath, QuickDescription, null);
                        }
                        else
                        {
                            CreateShortcut(systemStartPath, QuickName, copyFilePath, QuickDescription, null);                          
                        }
                    }
                    //创建桌面快速进入
                    CreateDesktopShortcut(true);
                    #endregion
                }
                else
                {
                    #region 关闭自启动功能
                    // If the Startup folder is missing, GetFiles throws, and the catch below
                    // returns false.
                    var reslut = GetQuickFromFolder(systemStartPath, appAllPath);
                    if (reslut.Count > 0)
                    {
                        for (int i = 0; i < reslut.Count; i++)
                        {
                            DeleteFile(reslut[i]);
                        }
                    }
                    #endregion
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("设置自启动异常:{0}", ex.Message.ToString()));
                return false;
            }
        }

        /// <summary>
        /// 创建快捷方式
        /// </summary>
        /// <param name="directory">快捷方式存放父级目录</param>
        /// <param name="shortcutName">快捷方式名称</param>
        /// <param name="targetPath">快捷指向路径</param>
        /// <param name="description">描述</param>
        /// <param name="iconLocation">要显示图标文件，null 则等于目标路径</param>
        /// <returns>是否成功</returns>
        private bool CreateShortcut(string directory, string shortcutName, string targetPath,
         string description = null, string iconLocation = null)
        {
            try
            {
                //创建快捷方式的时候进行创建父级目录，因为父级目录可能不存在
                if (!System.IO.Directory.Exists(directory))
                {
                    System.IO.Directory.CreateDirectory(directory);
                }
                //快捷方式存放完整地址，后缀一定是.lnk
                string shortcutPath = System.IO.Path.Combine(directory, string.Format("{0}.lnk", shortcutName));

                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutPath);
                shortcut.TargetPath = targetPath;//指定目标路径
                shortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(targetPath); //设置起始位置
                shortcut.WindowStyle = 1; //设置运行方式，默认为常规窗口
                shortcut.Description = description; //设置备注
                shortcut.IconLocation = string.IsNullOrWhiteSpace(iconLocation) ? targetPath : iconLocation;//快捷方式图标
                shortcut.Save();
                return true;
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// 查找对应指向的应用程序快捷方式
        /// </summary>
        /// <param name="directory">对应文件名</param>
        /// <param name="targetPath">快捷指向路径</param>
        /// <returns></returns>
        private System.Collections.Generic.List<string> GetQuickFromFolder(string directory, string targetPath)
        {
            System.Collections.Generic.List<string> resultList = new System.Collections.Generic.List<string>();
            resultList.Clear();
            string[] files = System.IO.Directory.GetFiles(directory, "*.lnk");
            if (files == null || files.Length < 1)
                return resultList;
            for (int i = 0; i < files.Length; i++)
            {
                if (this.GetAppPathFromQuick(files[i]) == targetPath)
                {
                    resultList.Add(files[i]);
                }
            }
            return resultList;
        }

        /// <summary>
        /// 根据快捷方式获取应用程序路径
        /// </summary>
        /// <param name="shortcutPath">快捷方式文件</param>
        /// <returns></returns>
        private string GetAppPathFromQuick(string shortcutPath)
        {
            if (System.IO.File.Exists(shortcutPath))
            {
                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutPath);
                return shortcut.TargetPath;
            }
            return "";
        }

        /// <summary>
        /// 删除 文件 or 快捷方式
        /// </summary>
        /// <param name="path"></param>
        private void DeleteFile(string path)
        {
            if (System.IO.File.GetAttributes(path) == System.IO.FileAttributes.Directory)
            {
                System.IO.Directory.Delete(path, true);
                return;
            }
            System.IO.File.Delete(path);
            return;
        }

        /// <summary>
        /// 在桌面快速创建快捷方式
        /// </summary>
        /// <param name="desktopPath">桌面地址</param>
        /// <param name="quickName">快捷方式名称</param>
        /// <param name="appPath">应用程序地址</param>
        public void CreateDesktopQuick(string desktopPath = "", string quickName = "", string appPath = "")
        {
            if (this.GetQuickFromFolder(desktopPath, appPath).Count < 1)
            { //避免重复的生成和查找遍历次数，这里做一次判断，如果没有就生成
                this.CreateShortcut(desktopPath, quickName, appPath, "软件描述");
            }
        }

        /// <summary>
        /// Logs the OS version, adding the service pack if there is one, and sets OsServer when the
        /// version text contains "Server" after its first character. It then logs the application
        /// version, falling back to major.minor of the executing assembly if the resource assembly
        /// lookup throws.
        /// </summary>
        private void GetSystemInfo()
        {
            OsServer = false;
            var osVer = Presenter.Model.OsVersion.GetVersion();
            if (!string.IsNullOrEmpty(osVer))
            {
                if (osVer.IndexOf("Server") > 0)
                    OsServer = true;
            }

            var osSp = Presenter.Model.OsVersion.GetServicePack();
            if (!string.IsNullOrEmpty(osSp))
                osVer += " with " + osSp;
            if (OsServer)
                Trace.WriteLine(@"Windows服务版: " + osVer);
            else
                Trace.WriteLine(@"Windows个人版: " + osVer);
            OsVersion = osVer;

            string appVer = "";
            try
            {
                appVer = "应用版本：" + System.Windows.Application.ResourceAssembly.GetName().Version.ToString();
            }
            catch
            {
                Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;
                appVer = "应用版本：" + appVersion.Major.ToString() + "." + appVersion.Minor.ToString();
            }

            Trace.WriteLine(appVer);
            AppVersion = appVer;
        }

        #endregion

        #region 其他函数

        /// <summary>
        /// Saves the QR fields from a non-null response. With immediately true and the dark window
        /// created, it opens the dark screen with show_mode; otherwise it only asks the dark
        /// window, if any, to refresh its QR code.
        /// </summary>
        internal void SetQrCode(UploadResponse qrcode, bool immediately, SHOW_MODE show_mode)
        {
            if(qrcode != null)
            {
                LocalConfig.SetQrUrl(true, qrcode.DownloadUrl);
                LocalConfig.SetQrPassword(true, qrcode.SecurityCode);
                LocalConfig.SetQrLogo(qrcode.Logo);
                LocalConfig.SetQrExpired(qrcode.Expired);
            }        

            if(immediately == true && winDark != null)
            {
                // Passing immediately through as true sends BlackScreen down its branch that opens
                // the dark window, not the device-toggle branch.
                BlackScreen(true, immediately, false, show_mode);
            }else
            {
                winDark?.UpdateQrCode();
            }
        }

        /// <summary>
        /// Overwrites dest with the running executable and starts dest. The Task is waited on, so
        /// Process.Start has returned before true is returned. Any exception is logged and gives
        /// false.
        /// </summary>
        private bool ApplicationUpdate(string dest)
        {
            try
            {
                string curr = Process.GetCurrentProcess().MainModule.FileName;
                if (!File.Exists(curr))
                    return false;

                File.Copy(curr, dest, true);
                Trace.WriteLine(string.Format("应用程序升级完成：{0}", dest));

                Task.Factory.StartNew(() =>
                {
                    System.Diagnostics.Process.Start(dest);
                }).Wait();

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("升级异常: {0}", ex.Message.ToString()));
            }

            return false;
        }

        /// <summary>
        /// Only managed resources are released, and only when disposing is true: the tray icon, the
        /// main window, and the mutex.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (notifyIcon != null)
                    notifyIcon.Dispose();
                if (winMain != null)
                    winMain.Dispose();
                mutex.Close();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Kills only the first process whose name contains processName, then stops; every
        /// exception is swallowed.
        /// </summary>
        public static void StopSameReceiverProcess(string processName)
        {
            try
            {
                Process[] allProcess = Process.GetProcesses();

                foreach (Process process in allProcess)
                {
                    if (process.ProcessName.Contains(processName))
                    {
                        process.Kill();
                        break;
                    }
                }
            }
            catch
            { }
        }

        #endregion

        /// <summary>
        /// Brings the main window forward and re-runs ShowMain. The mode is not set here, so what
        /// is shown depends on the current mode.
        /// </summary>
        public void Reopen()
        {
            winMain.Activate();

            winMain.Visibility = Visibility.Visible;

            ShowMain();
        }

        /// <summary>
        /// Static delegate shared by every DoEvents call; it ends the nested frame passed as its
        /// state.
        /// </summary>
        static DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(ExitFrame);
        /// <summary>
        /// Runs a nested dispatcher loop until a Background-priority callback ends it. Everything
        /// queued at a higher priority therefore runs before DoEvents returns. If the frame ends
        /// some other way, the pending exit operation is aborted.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame nestedFrame = new DispatcherFrame();
            DispatcherOperation exitOp =
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, exitFrameCallback, nestedFrame);
            Dispatcher.PushFrame(nestedFrame);
            if (exitOp.Status != DispatcherOperationStatus.Completed)
            {
                exitOp.Abort();
            }
        }

        /// <summary>
        /// Setting Continue to false makes Dispatcher.PushFrame return for the frame passed in.
        /// </summary>
        private static Object ExitFrame(Object state)
        {
            DispatcherFrame frame = state as DispatcherFrame;
            frame.Continue = false;
            return null;
        }
    }
}
