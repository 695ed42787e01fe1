/*
 * Shows a magnifying lens over one monitor. SceneOpen takes a screenshot of the chosen screen,
 * covers the screen with a near-transparent, topmost window and hides the cursor. OnRender then
 * draws a circle of that screenshot, enlarged by the configured magnification, around the position
 * reported by UsbHid, and keeps the cursor there. SceneRefresh, UpdateScale and UpdateGray only
 * store values and call InvalidateVisual, so each redraw reads the position again. The lens shows
 * the screenshot from open time, not the live screen.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Presenter
{
    /// <summary>
    /// Interaction logic for Magnifier.xaml
    /// </summary>
    public partial class Magnifier : Window
    {
        /// <summary>
        /// Size level: 0 gives a lens of spotMin and 100 gives spotMax, before the DPI factor.
        /// </summary>
        private UInt32 scale;
        private UInt32 gray;
        private double scaleFactor = 1;
        private bool cursorShow;
        private bool opened;
        /// <summary>
        /// Screenshot from the last SceneOpen; every render crops the lens content from it.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapSource screenBitmap;
        private UInt32 spotMin;
        private UInt32 spotMax;

        private System.Windows.Forms.Screen screen;

        public Magnifier()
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

        /// <summary>
        /// Each render reads the spot position, moves the cursor as Laser.SceneRefresh does, then
        /// draws a black ring and a circle filled with the enlarged screenshot area centred on that
        /// position.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            double spotScale = 1;
            System.Windows.Point position = UsbHid.SpotPosition(ref spotScale);
            position.X -= Left;
            position.Y -= Top;
            position.X = position.X / spotScale;
            position.Y = position.Y / spotScale;

            Rect r = new Rect(0, 0, this.Width, this.Height);

            if (opened && r.Contains(position))
            {
                if(NativeMethods.SetCursorPos((int)((position.X + Left) / scaleFactor), (int)((position.Y + Top) / scaleFactor)) == 0)
                {
                    this.Activate();
                }
            }

            // Same diameter formula as Laser.UpdateScale but without LASER_ZOOM or a thickness
            // floor: scale 50 with a range of 50 to 800 gives 425 at a factor of 1.
            double scaledDiameter = ((double)scale * (spotMax-spotMin) / 100 + spotMin)*this.scaleFactor;
            double radius = scaledDiameter / 2;
            //绘制黑色的边
            System.Windows.Media.EllipseGeometry ellipseOutter = new System.Windows.Media.EllipseGeometry(
                new System.Windows.Rect(position.X - radius - 2, position.Y - radius - 2,
                scaledDiameter + 4, scaledDiameter + 4));
            // Black ring, 4 units wide, on a rectangle 2 units larger on each side than the lens.
            System.Windows.Media.Pen pen = new Pen(Brushes.Black, 4);
            dc.DrawGeometry(null, pen, ellipseOutter);

            // Magnification is stored in percent: 200 becomes 2.0.
            double imageFactor = LocalConfig.GetMaginification();
            imageFactor = imageFactor / 100;

            double offsetX = 0,offsetY = 0,w = 0,h = 0;

            // Side of the screen square shown in the lens: 425 at 2.0 covers 212.5 units.
            double width = scaledDiameter / imageFactor;
            // The Viewbox is in fractions of the image, the default relative units; before the
            // window has a size this guard leaves an empty Viewbox instead of dividing by zero.
            if(this.Width != 0 && this.Height != 0 )
            {
                // Example: 1920x1080 with the point at (960, 540) and a side of 200 gives offsetX
                // = 860 / 1920 ≈ 0.448 and w ≈ 0.104.
                offsetX = (position.X - width / 2) / Width;
                offsetY = (position.Y - width / 2) / Height;
                w = width / Width;
                h = width / Height;
            }

            ImageBrush imageBrush = new ImageBrush(screenBitmap);
            imageBrush.Stretch = Stretch.UniformToFill;//填充并保证比例
            imageBrush.Viewbox = new Rect(offsetX, offsetY, w, h);

            System.Windows.Media.EllipseGeometry ellipse = new System.Windows.Media.EllipseGeometry(
                new System.Windows.Rect(position.X - radius, position.Y - radius,
                scaledDiameter, scaledDiameter));

            dc.DrawGeometry(imageBrush, null, ellipse);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Prevent window to be closed
            e.Cancel = true;
            base.OnClosing(e);
        }


        /// <summary>
        /// Only requests a redraw; OnRender reads the new position.
        /// </summary>
        public void SceneRefresh(object sender, EventArgs e)
        {
            this.InvalidateVisual();
        }

        public void UpdateScale(UInt32 s)
        {
            scale = s;
            this.InvalidateVisual();
        }

        public void UpdateGray(UInt32 g)
        {
            gray = g;
            this.InvalidateVisual();
        }

        /// <summary>
        /// Only stores the flag; nothing is redrawn.
        /// </summary>
        public void UpdateCursor(bool enable)
        {
            cursorShow = enable;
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

        /// <summary>
        /// Collects garbage only after an open window is hidden; the cursor is re-enabled in every
        /// case.
        /// </summary>
        public void SceneClose()
        {
            if (opened)
            {
                opened = false;
                this.Width = 0;
                this.Height = 0;
                this.Visibility = Visibility.Hidden;

                GC.Collect();
                GC.WaitForPendingFinalizers();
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


            System.Windows.Size monitorSize = new Size();
            // The bitmap is sized to the monitor size from GetMonitorSize, looked up by device
            // name, while the copy starts at the screen bounds' origin.
            NativeMethods.GetMonitorSize(screen.DeviceName, ref monitorSize);

            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap((int)monitorSize.Width,
                    (int)monitorSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
                {
                    // Taken before this window is made visible below, so the lens itself is not in
                    // the screenshot.
                    g.CopyFromScreen(this.screen.Bounds.X,
                            this.screen.Bounds.Y, 0, 0, bitmap.Size);

                    // GetHbitmap creates a GDI bitmap that needs DeleteObject once WPF has made
                    // its own BitmapSource from it.
                    IntPtr hBitmap = bitmap.GetHbitmap();
                    this.screenBitmap = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                        IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    NativeMethods.DeleteObject(hBitmap);
                    g.Dispose();
                }

                bitmap.Dispose();
            }

            this.Left = this.screen.Bounds.X * this.scaleFactor;
            this.Top = this.screen.Bounds.Y * this.scaleFactor;
            this.Width = this.screen.Bounds.Width * this.scaleFactor;
            this.Height = this.screen.Bounds.Height * this.scaleFactor;

            // Size level, gray level and cursor flag are reloaded from LocalConfig on each open.
            this.scale = LocalConfig.GetScaleLevelMagnifier();
            this.gray = LocalConfig.GetGrayLevel();
            this.cursorShow = LocalConfig.GetCursorShow();

            opened = true;
            this.Visibility = Visibility.Visible;

            EnableCursor(false);

            // Forces the first draw at the current spot position.
            this.InvalidateVisual();
        }
    }
}
