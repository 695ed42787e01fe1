/*
 * Shows a borderless, topmost, nearly transparent window that darkens one screen except for a
 * circular spotlight whose center follows a position reported by UsbHid. SceneOpen sizes the
 * window to a screen in DPI-scaled units, applies scale, gray and cursor settings from
 * LocalConfig, then shows it. SceneRefresh, used as an event handler, moves the circle and, while
 * open, the system cursor. SceneClose collapses and hides the window and restores the cursor.
 */
using System;
using System.Windows;
using Presenter.Hook;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using System.Timers;
using System.Windows.Forms;


namespace Presenter {
    public partial class Spotlight : Window
    {
        private uint scale;
        private uint gray;
        private bool cursorShow;
        private Boolean opened;
        private uint spotMin;
        private uint spotMax;
        private Screen screen;
        private double scaleFactor = 1;
        public Spotlight()
        {
            InitializeComponent();
            WindowStyle = WindowStyle.None;
			AllowsTransparency = true;
            // An alpha of 1 rather than 0 keeps the background practically invisible while the
            // window still receives mouse input instead of letting clicks pass through.
            Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
            Left = 0;
            Top = 0;
            this.Width = 0;
            this.Height = 0;
            Topmost = true;
            ShowInTaskbar = false;
            this.Visibility = Visibility.Hidden;
            opened = false;
            spotMin = 50;
            spotMax = 800;

            this.Loaded += OnWinLoaded;
        }

        private void OnWinLoaded(object sender, RoutedEventArgs e)
        {
            var winWrapper = new System.Windows.Interop.WindowInteropHelper(this);
            // The handle exists only after loading; the tool-window style keeps the window out of
            // the Alt+Tab list.
            int exStyle = NativeMethods.GetWindowLong(winWrapper.Handle, NativeMethods.GWL_EXSTYLE);
            exStyle |= NativeMethods.WS_EX_TOOLWINDOW;
            NativeMethods.SetWindowLong(winWrapper.Handle, NativeMethods.GWL_EXSTYLE, exStyle);
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Closing is always cancelled so the same instance can be shown again; SceneClose only
            // hides it.
            e.Cancel = true;
            base.OnClosing(e);
        }
        public void SceneRefresh(object sender, EventArgs e)
        {
            double s = 1;
            // Converts to window-relative coordinates, then divides by the factor SpotPosition
            // returns through s.
            var point = UsbHid.SpotPosition(ref s);
            point.X -= Left;
            point.Y -= Top;
            var mpoint = new Point(point.X / s, point.Y / s);
            spotlightCircle.Center = mpoint;
            Rect area = new Rect(0, 0, Width, Height);
            if (opened && area.Contains(mpoint)) {
                // Dividing by scaleFactor turns units back into pixels: at 144 DPI the factor is
                // 0.667, so 200 becomes 300. A failed move activates the window.
                if (NativeMethods.SetCursorPos((int)((mpoint.X + Left) / scaleFactor), (int)((mpoint.Y + Top) / scaleFactor)) == 0) {
                    this.Activate();
                }
            }
        }
        public void UpdateScale(UInt32 s)
        {
            scale = s;
            // Maps scale 0 to 100 linearly onto a diameter between spotMin and spotMax, then
            // halves it: scale 50 with 50 and 800 gives 425, so radius 212.5 at factor 1.
            double radius = ((double)(scale) * (spotMax - spotMin) / 100 + spotMin) * scaleFactor / 2;
            spotlightCircle.RadiusX = spotlightCircle.RadiusY = radius;
        }
        public void UpdateGray(UInt32 g)
        {
            gray = g;
            double s = (double)(gray) / 100;
            // Maps gray 0 to 100 linearly from ALPHA_MIN to ALPHA_MAX, then to a byte alpha.
            double a = s * (LocalConfig.ALPHA_MAX - LocalConfig.ALPHA_MIN) + LocalConfig.ALPHA_MIN;
            byte a8 = (byte)(255 * a);
            this.spotlightPath.Fill = new SolidColorBrush(Color.FromArgb(a8, 0x00, 0x00, 0x00));
        }
        public void UpdateCursor(Boolean enable)
        {
            // Only stores the flag; cursor visibility is applied in SceneOpen.
            cursorShow = enable;
        }
        private void EnableCursor(Boolean enable)
        {
            int max_try = 100;
            if (enable == false)
            {
                // ShowCursor changes a display counter and the cursor hides once it is negative;
                // each pass calls it twice, capped at 100 passes.
                while (max_try-- > 0 && NativeMethods.ShowCursor(0) >= 0)
                {
                    NativeMethods.ShowCursor(0);
                }
            }
            else
            {
                while (max_try-- > 0 && NativeMethods.ShowCursor(1) < 0)
                {
                    NativeMethods.ShowCursor(1) ;
                }
            }
        }        
        public void SceneClose()
        {
            if (opened)
            {
                opened = false;
                Width = 0;
                Height = 0;
                Visibility = Visibility.Hidden;
            }
            EnableCursor(true);
        }
        public void SceneOpen(Screen s, UInt32 min, UInt32 max)
        {
            // A null screen keeps the previous screen and size limits.
            if (s != null) {
                screen = s;
                spotMin = min;
                spotMax = max;
            }
            using (var g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero)) {
                // Pixels to WPF units: at 120 DPI the factor is 0.8, so a 1920-pixel-wide screen
                // becomes 1536 units.
                scaleFactor = 96.0 / g.DpiX;
            }

            Left = screen.Bounds.X * scaleFactor;
            Top = screen.Bounds.Y * scaleFactor;
            Width = screen.Bounds.Width * scaleFactor;
            Height = screen.Bounds.Height * scaleFactor;

            spotlightRect.Rect = new Rect(0, 0, screen.Bounds.Width * scaleFactor, screen.Bounds.Height * scaleFactor);

            // Runs before opened is set, so placing the circle does not move the cursor.
            SceneRefresh(null, null);

            UpdateScale(LocalConfig.GetScaleLevelSpotlight());
            UpdateGray(LocalConfig.GetGrayLevel());
            cursorShow = LocalConfig.GetCursorShow();
            if (!cursorShow) {
                EnableCursor(false);
            }
            opened = true;
            Visibility = Visibility.Visible;
        }
		
		public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
		public static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
		public const UInt32 SWP_NOMOVE = 0x0002;
		public const UInt32 SWP_NOSIZE = 0x0001;
	}
}
