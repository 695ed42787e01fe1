/*
 * Shows a countdown for the alarm kept by UsbHid, placed at the top centre of the work area.
 * WindowShow draws one tick at once and then polls the remaining seconds every 200 ms. Each tick
 * shows them as hh:mm:ss or mm:ss, fills a progress bar with the elapsed share and plays the
 * Windows Alarm01.wav when the count reaches zero. WindowClose, also reached through Escape, stops
 * polling and sound but only hides the window, so WindowShow can run on it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Automation.Peers;
using System.Windows.Threading;

using System.Diagnostics;
using System.IO;

namespace Presenter.Windows
{
    /// <summary>
    /// Timer.xaml 的交互逻辑
    /// </summary>
    public partial class TimerWindow : Window
    {
        private System.Windows.Threading.DispatcherTimer timeoutTimer;
        //倒计时钟鸣
        private uint timerCount;
        /// <summary>
        /// Kept so the next alarm or WindowClose can stop a sound that is still playing.
        /// </summary>
        private System.Media.SoundPlayer playerTimerCount;

        private Color color;

        public TimerWindow()
        {
            InitializeComponent();
            this.Left = (SystemParameters.WorkArea.Width - this.Width) / 2;
            this.Top = 0;
        }

        private void WindowDragMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // Any exception from DragMove is only written to the trace and goes no further.
                if (Mouse.GetPosition(this).Y < 40)
                    try
                    {
                        DragMove();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(string.Format("drag Time wnd err:{0}", ex.ToString()));
                    }
            }
        }

   
        /// <summary>
        /// 时间计时
        /// </summary> 
        private void CountDownTimer(object sender, EventArgs e)
        {
            uint hour, minute, second;
            //----[取得剩余时间]-----------------------//
            uint res_time = UsbHid.GetAlaramResTime();

            // Rings only on the change from a nonzero count seen on the previous tick to zero, so
            // a count that stays at zero rings once, not every 200 ms.
            if (timerCount!=0 && res_time==0)
            {
                //关闭先前正在播放的声音，不管是否有播放
                if (playerTimerCount != null)
                {
                    playerTimerCount.Stop();
                    playerTimerCount = null;
                }

                // Marks the bar full at expiry; the share computed below replaces this whenever
                // the total alarm time is above zero.
                ProgressbarAlarmCount.Value = 100;
                string fileNameToPlay = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Media\\Alarm01.wav";
                if (System.IO.File.Exists(fileNameToPlay))
                {
					System.Console.WriteLine("屏幕计时时间到");
                    playerTimerCount = new System.Media.SoundPlayer();
                    playerTimerCount.Stream =
                        new System.IO.FileStream(fileNameToPlay, FileMode.Open, FileAccess.Read);
                    playerTimerCount.Load();
                    playerTimerCount.Play();
                }
            }

            timerCount = res_time;

            // Splits the seconds: 3725 gives hour 1, leaving 125, so minute 2 and second 5, shown
            // as 01:02:05; 125 alone gives 02:05.
            hour = res_time /3600;
            res_time = res_time - 3600 * hour;
            minute = res_time / 60;
            second = res_time % 60;
            if (hour > 0)
            {
                labelTimerRest.Content = string.Format("{0:D2}:{1:D2}:{2:D2}", hour, minute, second);
            }
            else
            {
                labelTimerRest.Content = string.Format("{0:D2}:{1:D2}", minute, second);
            }

            if (UsbHid.GetAlaramTime() > 0)
            {
                // Elapsed share in percent: a total of 600 s with 150 s left gives 75. Both times
                // are read again from UsbHid here.
                ProgressbarAlarmCount.Value =
                    (double)((UsbHid.GetAlaramTime() - UsbHid.GetAlaramResTime()) * 100) / UsbHid.GetAlaramTime();
            }
        }

        public void WindowShow()
        {
            // The direct call fills the label before the first 200 ms tick arrives.
            CountDownTimer(null, null);
            timeoutTimer = new System.Windows.Threading.DispatcherTimer();
            timeoutTimer.Tick += new EventHandler(CountDownTimer);
            timeoutTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            timeoutTimer.Start();
            // Reset after that first tick, so the next tick cannot ring for a count that was
            // already zero when the window opened.
            timerCount = 0;

            color = LocalConfig.GetLaserNSColor();
            labelTimerRest.Foreground = new SolidColorBrush(color);

            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 关闭屏幕计时
        /// </summary>
        public void WindowClose()
        {
            if (timeoutTimer != null)
            {
                timeoutTimer.Stop();
                timeoutTimer = null;
            }

            if (playerTimerCount != null)
            {
                playerTimerCount.Stop();
                playerTimerCount = null;
            }

            // Hides instead of closing, which keeps the window reusable for WindowShow.
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 响应ESC键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeydown(object sender, KeyEventArgs e)
        {
            if (e.KeyStates == Keyboard.GetKeyStates(Key.Escape))           //esc 取消
            {
                // Escape acts only while the countdown is shown.
                if (Visibility == Visibility.Visible)
                {
                    WindowClose();
                }
            }
        }
	}
}
