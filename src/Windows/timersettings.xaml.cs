/*
 * Lets the user pick a countdown in whole minutes with the arrow and page keys, then starts it.
 * The duration is kept in seconds, loaded from LocalConfig and shown divided by 60. Each key press
 * restarts a four-second idle timer whose expiry commits the value through SetTimer, while a 100
 * ms timer keeps reactivating the window so key presses keep arriving. Escape cancels, and closing
 * by any path stops both timers so nothing is committed afterwards.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Automation.Peers;
using System.Windows.Threading;

namespace Presenter.Windows
{
    /// <summary>
    /// TimerSettings.xaml 的交互逻辑
    /// </summary>
    public partial class TimerSettings : Window
	{
        /// <summary>
        /// Duration in seconds; the key handler keeps it between 60 and 11940, that is 199 minutes.
        /// </summary>
        private ulong timeduration;
        private System.Windows.Threading.DispatcherTimer TimeoutTimer;
        private System.Windows.Threading.DispatcherTimer TimerGetfocus;
        private bool IsLoaded;      //代码避免闪烁的标记

        //在0.25秒钟内的间隔，指按键控制时连续的间隔小于0.25s，以防过快间隔时，不停使步长增加
        private DateTime lastKeyDownTime;  
        private uint CurrentAdjustSpan;         //调节步长，按键时，调节时间长度
        private int curClickSpanTimes;          //根据快速按键，调整的次数，如果过后，就进行复位
        /// <summary>
        /// The interval before the previous key press, which GetAdjustSpan uses to tell whether
        /// fast presses are consecutive; it starts at 100 ms.
        /// </summary>
        private double lastTotalMilliseconds;

        public TimerSettings()
        {
            InitializeComponent();

            this.IsLoaded = false;

            timeduration = LocalConfig.GetTimerDuration();
            LblTitle.Content = StaticMethods.GetResource("TimerSetting_LblTitle");
            LblTips.Content = StaticMethods.GetResource("TimerSetting_LblTips");
            LblMinute.Content = StaticMethods.GetResource("TimerSetting_LblMinute");
            LblTimer.Content = (timeduration / 60).ToString();

             
            // Midnight today makes the first key press look like a long pause, so that press
            // adjusts by one minute.
            lastKeyDownTime =  DateTime.Today;
            CurrentAdjustSpan = 1;
            curClickSpanTimes = 0;
            lastTotalMilliseconds = 100;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Topmost = true;
            this.Left = (SystemParameters.WorkArea.Width - this.Width) / 2;
            this.Top = (SystemParameters.WorkArea.Height - this.Height)/2;
           
            TimeoutTimer = new System.Windows.Threading.DispatcherTimer();
            TimeoutTimer.Tick += new EventHandler(TimeoutHandler);
            // Four seconds without a key press commits the shown value.
            TimeoutTimer.Interval = new TimeSpan(0, 0, 0,4,0);
            TimeoutTimer.Start();

            TimerGetfocus = new System.Windows.Threading.DispatcherTimer();
            TimerGetfocus.Tick += new EventHandler(TimeGetfocusHandler);
            TimerGetfocus.Interval = new TimeSpan(0, 0, 0, 0, 100);
            TimerGetfocus.Start();
        }

        private void TimeGetfocusHandler(object sender, EventArgs e)
        {
            //强制获得焦点
            Activate();
        }

        private void WindowRendered(object sender, EventArgs e)
        {
            //代码避免闪烁的标记
            IsLoaded = true;
        }

        private void WindowClose(object sender, EventArgs e)
        {
            //代码避免闪烁的标记
            IsLoaded = true;
            //关闭(如Alt+F4)后不再到时设置计时
            TimeoutTimer.Stop();
            TimerGetfocus.Stop();
        }

        private void TimeoutHandler(object sender, EventArgs e)
        {
            TimeoutTimer.Stop();
            TimerGetfocus.Stop();
            SetTimer();
        }

        private void WindowDragMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                if (Mouse.GetPosition(this).Y < 40)
                    DragMove();
            }
        }

        /// <summary>
        /// 响应按键:
        ///      上、左、PageUp：   时间 + 步长
        ///      下、右、PageDown： 时间 - 步长
        ///      ESC:   时间取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeydown(object sender, KeyEventArgs e)
        {
            // Stop then Start restarts the four-second countdown, so the value is committed only
            // after four idle seconds; this holds for every key, including those the switch
            // ignores.
            TimeoutTimer.Stop();
            TimeoutTimer.Start();
            //强制获得焦点
            Activate();

            switch (e.Key)
            {
                case Key.Up:
                case Key.Left:
                case Key.PageUp:
                    {
                        uint span = GetAdjustSpan();    
                        // Caps the duration at 11940 s: from 11700 with a 5-minute span the limit
                        // is 11940 - 300 = 11640, which 11700 exceeds, so the result is 11940 and
                        // not 12000.
                        if(timeduration <= 11940-span*60)
                        {
                            timeduration += span*60;
                        }
                        else
                        {
                            timeduration = 11940;
                        }
                        LblTimer.Content = (timeduration / 60).ToString();
                    }
                break;
                case Key.Right:
                case Key.PageDown:
                case Key.Down:
                    {
                        uint span = GetAdjustSpan();
                        // Floors at 60 s. A value equal to the span also drops to 60 rather than
                        // 0: 300 with a 5-minute span gives 60.
                        if (timeduration > span * 60)
                        {
                            timeduration -= span * 60;
                            LblTimer.Content = (timeduration / 60).ToString();
                        }
                        else //小于一分钟，就为一分钟
                        {
                            timeduration = 60;
                            LblTimer.Content = (timeduration / 60).ToString();
                        }
                    }
                break;
                case Key.Escape:     //esc 取消
                    {
                        if (this != null)
                        {
                            // Cancelling reports false to a ShowDialog caller and stops both
                            // timers before closing, so neither fires afterwards.
                            this.DialogResult = false;
                        }
                        TimeoutTimer.Stop();
                        TimerGetfocus.Stop();
                        Close();
                    }
                    break;
                case Key.Home:
                case Key.End:
                break;
            }
        }

        /// <summary>
        /// 根据在0.5秒钟内的间隔:
        ///     如果 0.01秒--0.25秒以内，按5次，步长为5分钟
        ///     如果 0.25秒--0.35秒以内，按5次，步长为3分钟
        ///     否则，认为是按键操作，步长为1分钟
        /// </summary>
        /// <returns></returns>
        private uint GetAdjustSpan()
        {
            // Reads and updates the time of the previous call, so every call counts as one key
            // press.
            TimeSpan ts = DateTime.Now - lastKeyDownTime;
            lastKeyDownTime = DateTime.Now;
            Trace.WriteLine(string.Format("按键间隔时间: {0}  span={1} curtimes= {2}", ts.TotalMilliseconds,CurrentAdjustSpan, curClickSpanTimes));

            // An interval under 250 ms extends a run of fast presses only when the previous
            // interval was also under 250 ms; otherwise the run restarts at 0. With fast repeats
            // after a pause, the fifth fast press brings the run to 4 and a 5-minute span, and the
            // eighth brings it to 7 and a 10-minute span.
            if (ts.TotalMilliseconds < 250)
            {
                if (lastTotalMilliseconds >= 250)       //如果大于250，降表示，前一次时间时间间隔已经大于250。
                {
                    curClickSpanTimes = 0;
                }
                else
                {
                    curClickSpanTimes++;
                }
                lastTotalMilliseconds = ts.TotalMilliseconds;
                if (curClickSpanTimes > 6)
                {
                    CurrentAdjustSpan = 10;
                }
                else if (curClickSpanTimes > 3)
                {
                    CurrentAdjustSpan = 5;
                }
            }
            else if (ts.TotalMilliseconds < 350)
            {
                // Intervals from 250 up to 350 ms form their own run, which restarts whenever the
                // previous interval fell outside that band; a run above 3 sets a 3-minute span.
                // Apart from that, the fast branches never lower the span, so 5 or 10 minutes
                // persist until a pause of 350 ms or more resets it to 1.
                if (lastTotalMilliseconds >= 350 || lastTotalMilliseconds < 250)       //如果大于350，降表示，前一次时间时间间隔已经大于350
                {
                    curClickSpanTimes = 0;
                }
                else
                {
                    curClickSpanTimes++;
                }
                lastTotalMilliseconds = ts.TotalMilliseconds;
                if (curClickSpanTimes > 3)
                {
                    CurrentAdjustSpan = 3;
                }
            }
            else
            {
                lastTotalMilliseconds = ts.TotalMilliseconds;
                curClickSpanTimes = 0;
                CurrentAdjustSpan = 1;
            }

            return CurrentAdjustSpan;
        }
    
        /// <summary>
        /// 设置计时
        /// </summary>
        public void SetTimer()
        {
            try
            {
                if (this != null)
                {
                    // Setting DialogResult throws when the window was not opened with ShowDialog.
                    // The empty catch swallows that, and the finally block commits the timer
                    // either way.
                    this.DialogResult = true;           //判断，通过
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Stores the enable flag, the duration and the start timestamp in LocalConfig,
                // then arms the alarm on UsbHid with the same timestamp and duration.
                ulong timeStamp = StaticMethods.GetTimeStamp();
                LocalConfig.SetTimerEnable(true);
                LocalConfig.SetTimerDuration(timeduration);
                LocalConfig.SetTimerStart(timeStamp);

                UsbHid.SetAlarm(true, timeStamp, (uint)timeduration);

                Close();
            }
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
