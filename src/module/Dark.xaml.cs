/*
 * Shows an opaque black, topmost window over one monitor with one of two views. One view is a
 * countdown and progress bar driven by the UsbHid alarm times. The other is a QR code built from
 * the configured URL, with an optional logo and password. SceneOpen sizes the window to the chosen
 * screen in WPF units, hides the cursor and picks the view. SceneClose hides every element, stops
 * the 200 ms timer and any looping alarm, and shrinks the window to zero. UpdateQrCode rebuilds
 * the cached qrImage and qrPassword that ShowQrCode lays out, and redraws only while the window is
 * open.
 */
using System;
using System.Windows;
using System.Windows.Media;
using QRCoder;

namespace Presenter
{
    /// <summary>
    /// Interaction logic for Dark.xaml
    /// </summary>
    public partial class Dark : Window, IDisposable
    {
        /// <summary>
        /// True between SceneOpen and SceneClose; UpdateQrCode redraws only while this is set, and
        /// SceneClose resizes and hides the window only when it is set.
        /// </summary>
        private bool opened;
        /// <summary>
        /// Screen the window last covered; SceneOpen keeps this value when it is passed null.
        /// </summary>
        private System.Windows.Forms.Screen screen;
        /// <summary>
        /// Cached QR drawing from UpdateQrCode; when null, ShowQrCode hides the QR image, logo and
        /// password label.
        /// </summary>
        private DrawingImage qrImage;
        /// <summary>
        /// Empty unless the configured password has 4 to 8 characters; a non-empty value moves the
        /// QR up 40 units and shows the password label.
        /// </summary>
        private string qrPassword;
        /// <summary>
        /// Size of each QR module passed to GetGraphic; ShowQrCode then stretches the image to its
        /// computed square.
        /// </summary>
        private const int qrPixelsPerModule = 20;

        private System.Windows.Threading.DispatcherTimer timeoutTimer;
        /// <summary>
        /// Remaining seconds seen on the previous tick; the alarm starts only when this is non-zero
        /// and the new value is zero, so it fires once, on the drop to zero.
        /// </summary>
        private uint timerCount;
        /// <summary>
        /// Looping alarm player; SceneClose, the next alarm and Dispose each stop it.
        /// </summary>
        private System.Media.SoundPlayer playerTimerCount;
        /// <summary>
        /// WPF units per physical pixel (96 / DpiX), recomputed on every SceneOpen.
        /// </summary>
        private double scaleFactor = 1;
        
        /// <summary>
        /// Any value other than SHOWMODE_NONE makes ShowQrCode show the upload-log warning.
        /// </summary>
        private SHOW_MODE Mode_Qrcode_show;
        private bool disposedValue;

        public Dark()
        {
            this.InitializeComponent();

            this.WindowStyle = WindowStyle.None;
            this.AllowsTransparency = true;
            this.Background = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            this.Left = this.Top = 0;
            // Zero size and hidden until SceneOpen sets the window to the screen bounds.
            this.Width = 0;
            this.Height = 0;
            this.Topmost = true;
            this.ShowInTaskbar = false;
            this.Visibility = Visibility.Hidden;
            this.opened = false;

            this.qrImage = null;
            this.qrPassword = "";

            this.timerCount = 0;

            this.labelLogo.Content = StaticMethods.GetResource("TitleVendee");
            this.labelLogo.Visibility = Visibility.Hidden;
            // With opened still false this only fills or clears the QR cache and draws nothing.
            this.UpdateQrCode(false);

            // The return value is discarded here; DrawQrLogo calls this again when it lays out the
            // logo.
            LocalConfig.GetQrLogoImage();
            
            this.Loaded += OnWinLoaded;

            //显示上传日志提示
            this.labelUploadLogWarning.Visibility = Visibility.Hidden;
            this.labelUploadLogWarning.Content = StaticMethods.GetResource("labelUploadLogWarning");
            Mode_Qrcode_show = SHOW_MODE.SHOWMODE_NONE;
        }

        /// <summary>
        /// Runs on Loaded, once the window handle exists; adding WS_EX_TOOLWINDOW to the extended
        /// style keeps the window out of the taskbar and the Alt+Tab list.
        /// </summary>
        void OnWinLoaded(object sender, RoutedEventArgs e)
        {
            //设置窗口样式为工具栏窗口.
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
            int windLong = NativeMethods.GetWindowLong(helper.Handle, NativeMethods.GWL_EXSTYLE);
            windLong = windLong | NativeMethods.WS_EX_TOOLWINDOW;
            NativeMethods.SetWindowLong(helper.Handle, NativeMethods.GWL_EXSTYLE, windLong);
        }

        /// <summary>
        /// Switches to the countdown view: hides the QR elements, paints the current time once,
        /// then starts a 200 ms timer that keeps calling CountDownTimer until SceneClose stops it.
        /// </summary>
        private void ShowScreenTimer()
        {
            this.labelPassword.Visibility = Visibility.Hidden;
            this.imageQrCode.Visibility = Visibility.Hidden;
            this.canvasQrLogo.Visibility = Visibility.Hidden;
            this.imageQrLogo.Visibility = Visibility.Hidden;

            // Called directly with null arguments so the label shows the time at once instead of
            // after the first tick.
            CountDownTimer(null, null);
            this.labelCountDown.Visibility = Visibility.Visible;
            this.labelAlarmCount.Visibility = Visibility.Visible;

            this.ProgressbarAlarmCount.Visibility = Visibility.Visible;
            // Total alarm time divided by 60 with integer division, so 150 shows as 2.
            this.labelAlarmCount.Content = string.Format("{0}: {1:D}", StaticMethods.GetResource("labelAlarmCount"), (UsbHid.GetAlaramTime()/60));

            ProgressbarAlarmCount.Minimum = 0;  // 最小值
            ProgressbarAlarmCount.Maximum = 100; // 最大值
            // A zero total would divide by zero, so the bar is shown full instead.
            if (UsbHid.GetAlaramTime() == 0)
            {
                ProgressbarAlarmCount.Value = 100;
            }
            else
            {
                // Elapsed share in percent, computed in unsigned integer arithmetic and so
                // truncated: a total of 600 with 150 remaining gives 450 * 100 / 600 = 75.
                ProgressbarAlarmCount.Value = ((UsbHid.GetAlaramTime()-UsbHid.GetAlaramResTime()) * 100) / UsbHid.GetAlaramTime(); // 运行时，动态设置Value属性即可显示进度条
            }

            // SceneClose stops this timer and drops the reference; each SceneOpen with screenTimer
            // true creates a new one.
            timeoutTimer = new System.Windows.Threading.DispatcherTimer();
            timeoutTimer.Tick += CountDownTimer;
            timeoutTimer.Interval = new TimeSpan(0, 0, 0, 0, 200); //200ms
            timeoutTimer.Start();
        }

        /// <summary>
        /// Timer tick: reads the remaining seconds, starts the looping alarm on the change to zero,
        /// formats the time and updates the progress bar.
        /// </summary>
        private void CountDownTimer(object sender, System.EventArgs e)
        {
            uint seconds = UsbHid.GetAlaramResTime();
            if (this.timerCount != 0 && seconds == 0)
            {
                // Any player still running is stopped before a new one is created.
                if(playerTimerCount != null)
                {
                    playerTimerCount.Stop();
                    playerTimerCount = null;
                }
                ProgressbarAlarmCount.Value = 100;     //  进度条显示为 100%    

                // The alarm plays only if this file exists under the Windows folder; otherwise the
                // countdown reaches zero silently.
                string fn = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows) + "\\Media\\Alarm01.wav";
                if (System.IO.File.Exists(fn))
                {
                    Console.WriteLine("屏幕计时时间到");
                    playerTimerCount = new System.Media.SoundPlayer();
                    playerTimerCount.Stream = new System.IO.FileStream(fn, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    playerTimerCount.Load();
                    playerTimerCount.PlayLooping();
                }
            }

            // Stored before the split below reduces seconds.
            this.timerCount = seconds;

            // Example: 3725 gives h 1, then 125 left, m 2, s 5, shown as "01:02:05"; under an hour
            // only minutes and seconds are shown, as in "02:05".
            uint h = seconds / (60 * 60);
            seconds -= h * 60 * 60;
            uint m = seconds / 60;
            uint s = seconds % 60;
            if (h != 0)
            {
                this.labelCountDown.Content = string.Format("{0:D2}:{1:D2}:{2:D2}", h, m, s);
            }
            else
            {
                this.labelCountDown.Content = string.Format("{0:D2}:{1:D2}", m, s);
            }

            if(UsbHid.GetAlaramTime() == 0)
            {
                ProgressbarAlarmCount.Value = 100;             
            }
            else
            {
                // Same percentage as in ShowScreenTimer, but the cast to double comes before the
                // division, so 7 remaining of 600 gives 98.83 rather than 98.
                ProgressbarAlarmCount.Value = (double)((UsbHid.GetAlaramTime() - UsbHid.GetAlaramResTime()) * 100) / UsbHid.GetAlaramTime(); 
            }

        }

        /// <summary>
        /// Switches to the QR view: hides the countdown elements, sets the warning by mode, then
        /// lays out the cached QR, logo and password relative to the window size set by SceneOpen.
        /// </summary>
        private void ShowQrCode()
        {
            this.labelCountDown.Visibility = Visibility.Hidden;
            this.labelAlarmCount.Visibility = Visibility.Hidden;

            this.ProgressbarAlarmCount.Visibility = Visibility.Hidden;

            if (Mode_Qrcode_show == SHOW_MODE.SHOWMODE_NONE)
            {
                this.labelUploadLogWarning.Visibility = Visibility.Hidden;
            }
            else
            {
                this.labelUploadLogWarning.Visibility = Visibility.Visible;
            }

            if (this.qrImage != null)
            {
                this.imageQrCode.Visibility = Visibility.Visible;

                // Square side is two thirds of the shorter window side: 1920x1080 gives 720, with
                // a left margin of 600 and a top margin of 180.
                double scaledBorder = this.Width > this.Height ? this.Height : this.Width;
                scaledBorder = scaledBorder * 2 / 3;
                if (this.qrPassword.Length == 0)
                {
                    this.imageQrCode.Width = this.imageQrCode.Height = scaledBorder;
                    this.imageQrCode.Margin = new Thickness((this.Width - scaledBorder) / 2, (this.Height - scaledBorder) / 2, 0, 0);
                    this.imageQrCode.Source = this.qrImage;

                    Rect qrRect = new Rect((this.Width - scaledBorder) / 2, (this.Height - scaledBorder) / 2, scaledBorder, scaledBorder);
                    // Logo takes 20% of the QR side, centred on the QR.
                    DrawQrLogo(qrRect, 0.2);
                    // Warning sits 20 units below the QR's bottom edge.
                    this.labelUploadLogWarning.Margin = new Thickness(100, qrRect.Bottom + 20, 0, 0);

                    this.labelPassword.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.imageQrCode.Width = this.imageQrCode.Height = scaledBorder;
                    // Moved up 40 units to make room for the password label below.
                    this.imageQrCode.Margin = new Thickness((this.Width - scaledBorder) / 2, (this.Height - scaledBorder) / 2 - 40, 0, 0);
                    this.imageQrCode.Source = this.qrImage;

                    Rect qrRect = new Rect((this.Width - scaledBorder) / 2, (this.Height - scaledBorder) / 2 - 40, scaledBorder, scaledBorder);
                    DrawQrLogo(qrRect, 0.2);

                    this.labelPassword.Visibility = Visibility.Visible;
                    Thickness margin = this.labelPassword.Margin;
                    // With the 1920x1080 example the label top is (1080 + 720) / 2 + 10 = 910; its
                    // other margins come from the XAML.
                    margin.Top = (this.Height + scaledBorder) / 2 + 10;
                    this.labelPassword.Margin = margin;
                    this.labelPassword.Content = StaticMethods.GetResource("LabelPassword") + " " + this.qrPassword;

                    this.labelUploadLogWarning.Margin = new Thickness(100, qrRect.Bottom + 20, 0, 0);
                }

                return;
            }
            else
            {
                // Without a QR image all QR-related elements are hidden; the warning visibility
                // set above still applies.
                this.imageQrCode.Visibility = Visibility.Hidden;
                this.imageQrLogo.Visibility = Visibility.Hidden;
                this.labelPassword.Visibility = Visibility.Hidden;
                this.canvasQrLogo.Visibility = Visibility.Hidden;
                return;
            }
        }

        /// <summary>
        /// Centres a canvas of side scale times the QR side on qrRect, and places the logo image in
        /// it 5 units smaller on each edge: a 720 QR at 0.2 gives a 144 canvas at left 600 + 288 =
        /// 888 and a 134 image.
        /// </summary>
        private void DrawQrLogo(Rect qrRect, double scale)
        {
            System.Windows.Media.Imaging.BitmapSource qrLogoImage = LocalConfig.GetQrLogoImage();
            // Logos 10 units or fewer wide or high are treated as not loaded.
            if (qrLogoImage == null || qrLogoImage.Width <= 10 || qrLogoImage.Height <= 10)
            {
                // logo 图片还未加载还是没加载到
                this.imageQrLogo.Visibility = Visibility.Hidden;
                this.canvasQrLogo.Visibility = Visibility.Hidden;
                return;
            }

            this.imageQrLogo.Visibility = Visibility.Visible;
            this.canvasQrLogo.Visibility = Visibility.Visible;

            // 计算 logo 的大小
            double width = qrRect.Width * scale;
            double height = qrRect.Height * scale;

            // 设置显示 logo 的 Canvas 的大小和位置
            this.canvasQrLogo.Width = width;
            this.canvasQrLogo.Height = height;
            this.canvasQrLogo.Margin = new Thickness((qrRect.Width - width) / 2 + qrRect.Left, (qrRect.Height - height) / 2 + qrRect.Top, 0, 0);

            // 计算白边距离
            double borderWidth = 5;
            // 计算 logo 的显示宽高
            width = (qrRect.Width * scale) - (2 * borderWidth);
            height = (qrRect.Height * scale) - (2 * borderWidth);

            // 设置 logo 图片的大小和图片
            this.imageQrLogo.Width = width;
            this.imageQrLogo.Height = height;
            this.imageQrLogo.Source = qrLogoImage;
        }

        /// <summary>
        /// SceneClose hides the window instead; cancelling keeps this instance usable for later
        /// SceneOpen calls.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Prevent window to be closed
            e.Cancel = true;
            base.OnClosing(e);
        }

        public void SceneRefresh(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// ShowCursor returns the display counter, and the cursor is visible at 0 or above. Each
        /// loop pass calls it twice, in the condition and in the body, moving the counter two
        /// steps. n caps the loop at 100 passes.
        /// </summary>
        private void EnableCursor(bool enable)
        {
            int n = 100;
            if (enable)
            {
                while (n-- > 0 && NativeMethods.ShowCursor(1) < 0)
                {
                    NativeMethods.ShowCursor(1);
                }
            }
            else
            {
                while (n-- > 0 && NativeMethods.ShowCursor(0) >= 0)
                {
                    NativeMethods.ShowCursor(0);
                }
            }
        }

        /// <summary>
        /// Only affects the next ShowQrCode call; nothing is redrawn here.
        /// </summary>
        public void SetQrCodeShowMode(SHOW_MODE mode)
        {
            Mode_Qrcode_show = mode;
        }

        /// <summary>
        /// Can be called when already closed: the element, timer and player steps run regardless,
        /// only the resize and hide step depends on opened, and the cursor is always re-enabled.
        /// </summary>
        public void SceneClose()
        {
            this.labelPassword.Visibility = Visibility.Hidden;
            this.imageQrCode.Visibility = Visibility.Hidden;
            this.canvasQrLogo.Visibility = Visibility.Hidden;
            this.imageQrLogo.Visibility = Visibility.Hidden;
            this.labelCountDown.Visibility = Visibility.Hidden;
            this.labelAlarmCount.Visibility = Visibility.Hidden;
            this.ProgressbarAlarmCount.Visibility = Visibility.Hidden;

            if(this.timeoutTimer != null)
            {
                this.timeoutTimer.Stop();
                this.timeoutTimer = null;
            }

            if(playerTimerCount != null)
            {
                playerTimerCount.Stop();
                playerTimerCount = null;
            }

            if (opened)
            {
                opened = false;
                this.Width = 0;
                this.Height = 0;
                this.Visibility = Visibility.Hidden;

            }

            EnableCursor(true);
        }

        /// <summary>
        /// A null screen reuses the one from an earlier call, so the first call needs a non-null
        /// screen.
        /// </summary>
        public void SceneOpen(System.Windows.Forms.Screen s, bool immediately, bool screenTimer)
        {
            if (s != null)
            {
                this.screen = s;
            }

            using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                // At 144 DPI this is 0.667, so a 2880-pixel-wide screen becomes 1920 units.
                scaleFactor = 96.0 / gfx.DpiX;
            }

            // Screen bounds are in physical pixels; multiplying converts them to WPF units.
            this.Left = this.screen.Bounds.X * this.scaleFactor;
            this.Top = this.screen.Bounds.Y * this.scaleFactor;
            this.Width = this.screen.Bounds.Width * this.scaleFactor;
            this.Height = this.screen.Bounds.Height * this.scaleFactor;

            opened = true;
            this.Visibility = Visibility.Visible;

            EnableCursor(false);

            if (screenTimer)
            {
                // Reset so that an alarm already at zero when the view opens does not play.
                this.timerCount = 0;
                ShowScreenTimer();
            }
            else
            {
                UpdateQrCode(immediately);
                ShowQrCode();
            }
        }

        /// <summary>
        /// Rebuilds the QR cache from LocalConfig and redraws if the window is open; on any early
        /// return both the image and the password are cleared.
        /// </summary>
        public void UpdateQrCode(bool immediately)
        {
            uint qrMode = LocalConfig.GetQrMode();
            // When immediately is false and the configured mode is 1, the QR is cleared instead of
            // generated.
            if (!immediately && qrMode == 1)
            {
                this.qrImage = null;
                this.qrPassword = "";
                return;
            }

            string url = LocalConfig.GetQrUrl();
            string pwd = LocalConfig.GetQrPassword();

            if (url == null || url.Length == 0)
            {
                this.qrImage = null;
                this.qrPassword = "";
                return;
            }

            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            // URLs of 128 characters or more use error correction level M, and shorter ones level
            // H, which has more redundancy and so needs more modules for the same text.
            XamlQRCode qrCode = new XamlQRCode(qrGenerator.CreateQrCode(url, url.Length >= 128 ? QRCodeGenerator.ECCLevel.M : QRCodeGenerator.ECCLevel.H));
            qrImage = qrCode.GetGraphic(qrPixelsPerModule);
        

            // The password is kept only at 4 to 8 characters; otherwise it is dropped and the
            // label stays hidden.
            if (pwd != null && pwd.Length <= 8 && pwd.Length >= 4)
            {
                this.qrPassword = pwd;
            }
            else
            {
                this.qrPassword = "";
            }

            // While closed, the next SceneOpen lays out the cache through ShowQrCode.
            if (this.opened)
            {
                ShowQrCode();
            }
        }

        /// <summary>
        /// Releases only the alarm player; disposedValue makes repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing && this.playerTimerCount != null)
                {
                    this.playerTimerCount.Stop();
                    this.playerTimerCount.Dispose();
                    this.playerTimerCount = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
