/*
 * Shows a centred notice whose title, instructions and help caption come from resource keys.
 * Pressing any key, clicking anywhere or clicking the help label hides the window rather than
 * closing it, so the same instance can be shown again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Diagnostics;

namespace Presenter.Windows
{
    /// <summary>
    /// PromptWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PromptWindow : Window
    {
        public PromptWindow()
        {
            InitializeComponent();
            
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.labelTitle.Content = StaticMethods.GetResource("ApplicationName");
            this.textInstructions.Text = StaticMethods.GetResource("PromptWaitReceiver");
            this.labelHelp.Content = StaticMethods.GetResource("PromptLabeHelp");
        }

        /// <summary>
        /// Delegates to the ShowHelp of the first MainWindow found in Application.Current.Windows;
        /// if none is open, nothing happens.
        /// </summary>
        private void ShowHelp()
        {
            // 与主窗口的帮助相同
            foreach (Window window in Application.Current.Windows)
            {
                MainWindow main = window as MainWindow;
                if (main != null)
                {
                    main.ShowHelp();
                    return;
                }
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // F1 shows help first; every key, F1 included, then hides the window.
            if (e.KeyStates == Keyboard.GetKeyStates(Key.F1))
            {
                ShowHelp();
            }
            this.Visibility = Visibility.Hidden;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }

        private void labelHelp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Starts whatever the HyperLinkDownload resource string names, then hides the window.
            System.Diagnostics.Process.Start(new ProcessStartInfo(StaticMethods.GetResource("HyperLinkDownload")));
            this.Visibility = Visibility.Hidden;
        }

        private void labelHelp_MouseEnter(object sender, MouseEventArgs e)
        {
            // An alpha of 40 out of 255 gives a faint white highlight while hovering; MouseLeave
            // restores the transparent background.
            labelHelp.Background = new SolidColorBrush(Color.FromArgb(40, 255, 255, 255));
        }

        private void labelHelp_MouseLeave(object sender, MouseEventArgs e)
        {
            labelHelp.Background = Brushes.Transparent;
        }
    }
}
