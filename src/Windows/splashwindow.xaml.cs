/*
 * Shows a centred, non-resizable splash screen painted with Loading.png stretched over the whole
 * window. It closes itself after four seconds on the first launch reported by LocalConfig, or
 * after one second otherwise. A key press or the close button closes it early, while a mouse press
 * first starts the HyperLinkDownload resource target and then closes it. GetTrayWindowPos reads
 * the screen rectangle of the tray toolbar window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;


namespace Presenter.Windows
{
    /// <summary>
    /// SplashWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SplashWindow : Window
    {
        /// <summary>
        /// Its handler stops it before closing the window, so it fires only once.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer TimeoutTimer;
        public SplashWindow()
        {
            InitializeComponent();
            BitmapImage bitmapImage = new BitmapImage(new Uri(StaticMethods.GetBinaryUri("Loading.png"), UriKind.RelativeOrAbsolute));
            double pixelWidth = bitmapImage.Width * bitmapImage.DpiX / 96;

            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            ImageBrush image = new ImageBrush();
            image.ImageSource = bitmapImage;
            image.Stretch = Stretch.Fill;
            this.Background = image;
            TimeoutTimer = new System.Windows.Threading.DispatcherTimer();
            TimeoutTimer.Tick += new EventHandler(TimeoutHandler);
            // The first launch gets four seconds so the splash stays readable; later launches keep
            // it to one second.
            if (LocalConfig.GetFirstLaunch())
            {
                TimeoutTimer.Interval = new TimeSpan(0, 0, 4);
            }
            else
            {
                TimeoutTimer.Interval = new TimeSpan(0, 0, 1);
            }
            TimeoutTimer.Start();
        }

        private void TimeoutHandler(object sender, EventArgs e)
        {
            TimeoutTimer.Stop();
            this.Close();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            this.Close();
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo(StaticMethods.GetResource("HyperLinkDownload")));
            this.Close();
        }

        private void onClickbtnCloseWin(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

		/*
  		 * 获取托盘区窗口位置
		*/
		private bool GetTrayWindowPos(ref NativeMethods.RECT rect)
		{
			IntPtr hTopWnd = LocalConfig.FindTrayToolbarWindow();
			// Zeroed first, so when no tray window is found the all-zero check below returns
			// false.
			rect.left = rect.right = rect.top = rect.bottom = 0;
			if (hTopWnd != IntPtr.Zero)
				NativeMethods.GetWindowRect(hTopWnd, out rect);

			if (rect.left == 0 && rect.right == 0 && rect.top == 0 && rect.bottom == 0)
				return false;

			return true;
		}
	}
}
