/*
 * Shows a short-lived notice centred on screen. Depending on the mode it shows either a resource
 * string or an image from a resource URI, and it closes itself when its timer fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Presenter.Windows
{
    /// <summary>
    /// TransparentWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TransparentWindow : Window
    {
        private System.Windows.Threading.DispatcherTimer TimeoutTimer;
        public TransparentWindow(MODE_TRANSWIN mode, string msg, int prolongtime)
        {
            InitializeComponent();

            // Text mode hides the image; any other mode hides the text and treats msg as an image
            // resource name.
            if (mode == MODE_TRANSWIN.MODE_TRANSWIN_STR)
            {
                this.MsgText.Text = StaticMethods.GetResource(msg);
                this.imagePic.Visibility = Visibility.Hidden;
            }
            else
            {
                this.MsgText.Visibility = Visibility.Hidden;
                imagePic.Source = new BitmapImage( 
                    new Uri(StaticMethods.GetResourceUri(msg), UriKind.RelativeOrAbsolute));
            }

            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            
            TimeoutTimer = new System.Windows.Threading.DispatcherTimer();
            TimeoutTimer.Tick += new EventHandler(TimeoutHandler);
            // Each unit of prolongtime is 500 ms, so the default of 3 keeps the window up for 1.5
            // s.
            TimeoutTimer.Interval = new TimeSpan(0, 0, 0, 0, 500 * prolongtime);
            TimeoutTimer.Start();
        }

        private void TimeoutHandler(object sender, EventArgs e)
        {
            TimeoutTimer.Stop();
            Close();
        }

        public static void Show(MODE_TRANSWIN mode, string msg, int time = 3)
        {
            try
            {
                // Shown without ShowDialog, so the caller continues at once; any exception while
                // building or showing it goes to a MessageBox instead of propagating.
                new TransparentWindow(mode, msg, time).Show();
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }
    }
}
