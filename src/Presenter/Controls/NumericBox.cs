using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Input;

namespace Presenter.Controls
{
    // 定时器时长输入框 (单位: 分钟)
    internal class NumericBox : TextBox
    {
        // 与 TimerSettings 的范围相同: 1 ~ 199 分钟 (60 ~ 11940 秒)
        private const uint MinuteMin = 1;
        private const uint MinuteMax = 199;

        // 回车确认后的回调 (MainWindow.TimerApply)
        public event Action Applied;

        public void NumericBoxLoaded()
        {
            MaxLength = 3;
            InputMethod.SetIsInputMethodEnabled(this, false);
            Reload();
        }

        // 显示已保存的时长
        public void Reload()
        {
            Text = (LocalConfig.GetTimerDuration() / 60).ToString();
        }

        // 保存输入的时长; start 为 true 时开启并开始计时
        public void ApplyTimer(bool start)
        {
            uint minutes;
            if (!uint.TryParse(Text.Trim(), out minutes))
            {
                minutes = (uint)(LocalConfig.GetTimerDuration() / 60);
            }
            if (minutes < MinuteMin)
            {
                minutes = MinuteMin;
            }
            else if (minutes > MinuteMax)
            {
                minutes = MinuteMax;
            }
            Text = minutes.ToString();

            ulong duration = minutes * 60UL;
            LocalConfig.SetTimerDuration(duration);

            if (start)
            {
                ulong timeStamp = StaticMethods.GetTimeStamp();
                LocalConfig.SetTimerEnable(true);
                LocalConfig.SetTimerStart(timeStamp);
                UsbHid.SetAlarm(true, timeStamp, (uint)duration);
                Trace.WriteLine(string.Format("定时器开始: {0} 分钟", minutes));
            }
            else if (!LocalConfig.GetTimerEnable(true) && UsbHid.GetAlaramTime() != 0)
            {
                // 定时器已关闭, 停止正在进行的计时
                UsbHid.SetAlarm(false, 0, 0);
            }
        }

        // 只允许输入数字
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            foreach (char c in e.Text)
            {
                if (!char.IsDigit(c))
                {
                    e.Handled = true;
                    return;
                }
            }
            base.OnPreviewTextInput(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ApplyTimer(false);
                Applied?.Invoke();
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }
    }
}
