/*
 * Keeps a hidden, topmost notification window out of the taskbar and pops it up in the
 * bottom-right corner of the work area. A DispatcherTimer hides it again four seconds after each
 * Popup. Calling Popup while the window is already visible does nothing. HideWnd and the close
 * button hide it at once.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Presenter.Windows
{
    /// <summary>
    /// FlyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FlyWindow : Window
    {
        DispatcherTimer TimeoutTimer;

        public FlyWindow()
        {
            Topmost = true;
            ShowInTaskbar = false;

            Visibility = Visibility.Hidden;

            InitializeComponent();
            label.Content = StaticMethods.GetResource("FlyPrompt");
            FlylabelWarning.Content = StaticMethods.GetResource("FlyLabelWinTitle");

            TimeoutTimer = new DispatcherTimer();
            TimeoutTimer.Tick += new EventHandler(TimeoutHandler);
            TimeoutTimer.Interval = new TimeSpan(0, 0, 0, 4, 0);      //四秒自动消失
            // The timer already runs while the window is hidden; its first tick only stops it and
            // hides the window again.
            TimeoutTimer.Start();
        }

        private void TimeoutHandler(object sender, EventArgs e)
        {
            TimeoutTimer.Stop();
            this.Visibility = Visibility.Hidden;
        }

        public void Popup(uint type)
        {
            if (this.Visibility == Visibility.Visible)
            {
                return;
            }
            imagedevice.Source = new BitmapImage(new Uri(StaticMethods.GetResourceUri("DeviceTypePresenter.png"), UriKind.RelativeOrAbsolute));
            this.FlylabelWarning.Content = StaticMethods.GetResource("DeviceTypePresenter") + StaticMethods.GetResource("FlyLabelWinTitle");

            // WorkArea leaves out the taskbar; e.g. a 1920x1040 work area and a 300x100 window
            // give Left 1620 and Top 940.
            Left = SystemParameters.WorkArea.Width - Width;
            Top = SystemParameters.WorkArea.Height - Height;

            // Stop before Start restarts the count, so the window stays up for the full four
            // seconds from this call.
            TimeoutTimer.Stop();
            TimeoutTimer.Start();
            this.Visibility = Visibility.Visible;
        }

        public void HideWnd()
        {
            this.Visibility = Visibility.Hidden;
        }

        void OnCloseClick(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        } 
    }
}
