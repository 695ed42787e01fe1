/*
 * Shows a near-transparent, topmost window over one monitor that draws a laser-pointer spot at the
 * position reported by UsbHid and keeps the system cursor on it. SceneOpen sizes the window to the
 * screen, loads the spot size and colours from LocalConfig, and hides the cursor. SceneRefresh is
 * then called to move the spot, and UpdateScale resizes it. SceneClose hides and shrinks the
 * window, moves the cursor about when the active window's title starts with PowerPoint, and shows
 * the cursor again.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Threading;

namespace Presenter
{
    /// <summary>
    /// Interaction logic for Laser.xaml
    /// </summary>
    public partial class Laser : Window
    {
        /// <summary>
        /// Size level: 0 gives spotMin and 100 gives spotMax, before the zoom and DPI factors.
        /// </summary>
        private UInt32 scale;
        private Color color;
        private Color color_out;
        /// <summary>
        /// WPF units per physical pixel, set by SceneOpen and used by UpdateScale and SceneRefresh.
        /// </summary>
        private double scaleFactor = 1;
        private bool opened;

        /// <summary>
        /// Diameter range for scale; SceneOpen replaces it only when it also gets a non-null
        /// screen.
        /// </summary>
        private UInt32 spotMin;
        private UInt32 spotMax;

        private System.Windows.Forms.Screen screen;

        public Laser()
        {
            this.InitializeComponent();

            this.WindowStyle = WindowStyle.None;
            this.AllowsTransparency = true;
            this.Left = 0;
            this.Top = 0;
            this.Width = 0;
            this.Height = 0;
            this.Topmost = true;
            this.ShowInTaskbar = false;
            this.Visibility = Visibility.Hidden;
            this.opened = false;
            // An alpha of 1 rather than 0 keeps the window hit-testable under AllowsTransparency
            // while it stays nearly invisible.
            this.Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));

            spotMin = 50;
            spotMax = 800;

            this.Loaded += OnWinLoaded;
        }

        void OnWinLoaded(object sender, RoutedEventArgs e)
        {
            //设置窗口样式为工具栏窗口.
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
            int windLong = NativeMethods.GetWindowLong(helper.Handle, NativeMethods.GWL_EXSTYLE);
            windLong = windLong | NativeMethods.WS_EX_TOOLWINDOW;
            NativeMethods.SetWindowLong(helper.Handle, NativeMethods.GWL_EXSTYLE, windLong);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Prevent window to be closed
            e.Cancel = true;
            base.OnClosing(e);
        }

        /// <summary>
        /// Takes the spot position from UsbHid, makes it relative to the window and divides it by
        /// the returned spotScale, then centres both ellipses there. While the window is open and
        /// the point lies inside it, the system cursor is moved to the same point converted back to
        /// pixels. If SetCursorPos returns 0, the window is activated.
        /// </summary>
        public void SceneRefresh(object sender, EventArgs e)
        {
            double spotScale = 1;
            System.Windows.Point position = UsbHid.SpotPosition(ref spotScale);
            position.X -= Left;
            position.Y -= Top;
            Point p = new Point(position.X / spotScale, position.Y / spotScale);
            this.laserEllipse.Center = p;
            this.laserEllipseOut.Center = p;

            Rect r = new Rect(0, 0, this.Width, this.Height);

            if (opened && r.Contains(p))
            {
                // Dividing by scaleFactor converts to pixels: 1280 units at 0.667 gives 1920.
                if (NativeMethods.SetCursorPos((int)((p.X + Left)/ scaleFactor), (int)((p.Y + Top)/ scaleFactor)) == 0)
                {
                    this.Activate();
                }
            }
        }

        /// <summary>
        /// Diameter = scale * (spotMax - spotMin) / 100 + spotMin, times scaleFactor and
        /// LASER_ZOOM: scale 50 with the default range 50 to 800 gives 425 at factors of 1, so
        /// radius 212.5 and outer radius 218.5.
        /// </summary>
        public void UpdateScale(UInt32 s)
        {
            scale = s;
            
            double diameter = ((double)scale * (spotMax-spotMin) / 100 + spotMin) * this.scaleFactor*LocalConfig.LASER_ZOOM;
            double thickness = LocalConfig.LASER_THINKNESS;
            // The diameter never drops below the configured thickness.
            if (diameter < thickness)
            {
                diameter = thickness;
            }

            double radiusX = diameter / 2;
            this.laserEllipse.RadiusX = laserEllipse.RadiusY = radiusX;
            this.laserEllipseOut.RadiusX = laserEllipseOut.RadiusY = radiusX+6;

            // Below radius 30 the spot is a solid dot filled with the inner colour and the outer
            // ring is hidden; otherwise it is a hollow ring with the outer path shown.
            if (laserEllipse.RadiusX < 30)
            {
                this.laserPath1.Visibility = Visibility.Hidden;
                this.laserPath.Fill = this.laserPath.Stroke;
            }
            else
            {
                this.laserPath1.Visibility = Visibility.Visible;
                this.laserPath.Fill = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            }
        }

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

        public void SceneClose()
        {
            if (opened)
            {
                opened = false;
                this.Width = 0;
                this.Height = 0;
                this.Visibility = Visibility.Hidden;
            }

            // 画笔模式结束后刷新一次 UI，避免 PPT 全屏退出残留
            if (StaticMethods.GetActiveWindowTitle().StartsWith("PowerPoint"))
            {
                // Saves the cursor, moves it through six fixed points with a 5 ms pause after
                // each, then restores it, blocking the calling thread for about 35 ms.
                NativeMethods.POINT pos;
                NativeMethods.GetCursorPos(out pos);

                NativeMethods.SetCursorPos(0, 0);
                Thread.Sleep(5);

                NativeMethods.SetCursorPos(500, 500);
                Thread.Sleep(5);

                NativeMethods.SetCursorPos(700, 700);
                Thread.Sleep(5);

                NativeMethods.SetCursorPos(900, 900);
                Thread.Sleep(5);

                NativeMethods.SetCursorPos(600, 600);
                Thread.Sleep(5);

                NativeMethods.SetCursorPos(400, 400);
                Thread.Sleep(5);

                NativeMethods.SetCursorPos(pos.X, pos.Y);
                Thread.Sleep(5);
            }

            EnableCursor(true);
        }

        /// <summary>
        /// A null screen keeps the earlier screen and spot range, so the first call needs a
        /// non-null screen.
        /// </summary>
        public void SceneOpen(System.Windows.Forms.Screen s, UInt32 min, UInt32 max)
        {
            if (s != null)
            {
                this.screen = s;
                this.spotMin = min;
                this.spotMax = max;
            }

            using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                scaleFactor = 96.0 / gfx.DpiX;
            }

            this.Left = this.screen.Bounds.X * this.scaleFactor;
            this.Top = this.screen.Bounds.Y * this.scaleFactor;
            this.Width = this.screen.Bounds.Width * this.scaleFactor;
            this.Height = this.screen.Bounds.Height * this.scaleFactor;

            // Centres the spot before the window is shown; opened is still false here, so the
            // cursor is not moved.
            SceneRefresh(null, null);

            this.scale = LocalConfig.GetScaleLevelLaser();
            UpdateScale(scale);

            this.color = LocalConfig.GetLaserNSColor();
            this.color_out = LocalConfig.GetLaserColorReverse();
            // UpdateScale above copied the previous stroke brush into Fill, so the fill choice is
            // made again after the new colours are set.
            this.laserPath.Stroke = new SolidColorBrush(color);
            this.laserPath1.Stroke = new SolidColorBrush(color_out);
            if (laserEllipse.RadiusX < 30)
            {
                this.laserPath1.Visibility = Visibility.Hidden;
                this.laserPath.Fill = this.laserPath.Stroke;
            }
            else
            {
                this.laserPath1.Visibility = Visibility.Visible;
                this.laserPath.Fill = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            }

            opened = true;
            this.Visibility = Visibility.Visible;

            EnableCursor(false);
        }
    }
}
