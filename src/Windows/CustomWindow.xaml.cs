using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace Presenter.Windows
{
    /// <summary>
    /// CustomWindow.xaml 的交互逻辑: 为单击(0)/长按(1)录制一个自定义组合键
    /// </summary>
    public partial class CustomWindow : Window
    {
        private readonly int slot;
        private string keyText;

        public CustomWindow(int slot)
        {
            InitializeComponent();
            this.slot = slot;
            keyText = string.Empty;

            Topmost = true;
            InputMethod.SetIsInputMethodEnabled(this, false);
            labelTitle.Content = new HotKey("Customized", "None").ResName;
            textPrompt.Text = StaticMethods.GetResource("CustomKeyPrompt");
            buttonOK.Content = StaticMethods.GetResource("lblbuttonOK");
            buttonCancel.Content = StaticMethods.GetResource("lblbuttonCancel");
            buttonOK.IsEnabled = false;
        }

        // 所有按键都用于录制 (包括 Esc/Enter/Tab), 单独的修饰键不算组合键
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            Key key = (e.Key == Key.System) ? e.SystemKey : e.Key;
            switch (key)
            {
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.LeftShift:
                case Key.RightShift:
                case Key.LeftAlt:
                case Key.RightAlt:
                case Key.LWin:
                case Key.RWin:
                    return;
            }

            List<string> parts = new List<string>();
            ModifierKeys modifiers = Keyboard.Modifiers;
            if ((modifiers & ModifierKeys.Control) != 0)
            {
                parts.Add("Ctrl");
            }
            if ((modifiers & ModifierKeys.Shift) != 0)
            {
                parts.Add("Shift");
            }
            if ((modifiers & ModifierKeys.Alt) != 0)
            {
                parts.Add("Alt");
            }
            if ((modifiers & ModifierKeys.Windows) != 0)
            {
                parts.Add("Win");
            }
            parts.Add(key.ToString());

            keyText = string.Join("+", parts);
            labelKey.Content = keyText;
            // 键表中没有键码的键 (媒体键等) 不能发给设备
            byte modifier, usage;
            LocalConfig.ParseCustomKey(keyText, out modifier, out usage);
            buttonOK.IsEnabled = usage != 0;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            LocalConfig.SetCustomKey(slot, new HotKey("Customized", keyText));
            Trace.WriteLine(string.Format("自定义按键{0}: {1}", slot, keyText));
            DialogResult = true;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Window parentWindow = Application.Current.MainWindow;
            if (parentWindow != null && parentWindow != this)
            {
                this.Left = parentWindow.Left + (parentWindow.Width - this.ActualWidth) / 2;
                this.Top = parentWindow.Top + (parentWindow.Height - this.ActualHeight) / 2;
            }
        }

        private void WindowDragMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Mouse.GetPosition(this).Y < 40)
                {
                    DragMove();
                }
            }
        }
    }
}
