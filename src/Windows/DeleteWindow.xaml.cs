/*
 * Shows a topmost warning dialog whose checkbox starts checked only when
 * LocalConfig.GetDeviceInsertAutoStart() returns false. ShowWnd builds the dialog, shows it
 * modally and turns the outcome into a number: 0 for Cancel or any other close, 1 for OK with the
 * box unchecked, and 2 for OK with it checked. The constructor and the checkbox handler both write
 * the one static chkbox_status, which ShowWnd reads after the dialog closes.
 */
using System.Windows;
using System.Windows.Input;

namespace Presenter.Windows
{
    /// <summary>
    /// DeleteWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DeleteWindow : Window
    {
        /// <summary>
        /// Static, so every instance shares it; each constructor call resets it before the dialog
        /// is shown.
        /// </summary>
        static bool chkbox_status;
        public DeleteWindow()
        {
            InitializeComponent();
            string delMessageTitle = "MessageTitleWarning";
            string delInfoSuicide = "InfoSuicide";
            string delChkboxinfo = "checkBoxdelprogram";

            if (LocalConfig.GetDeviceInsertAutoStart())
            {
                chkbox_status = false;
            }
            else
            {
                chkbox_status = true;
            }

            Topmost = true;
            MessageTitle.Content = StaticMethods.GetResource(delMessageTitle);
            MsgText.Text = StaticMethods.GetResource(delInfoSuicide);
            checkBoxdelprogram.Content = StaticMethods.GetResource(delChkboxinfo); ;
            checkBoxdelprogram.IsChecked = chkbox_status;
            buttonOK.Content = StaticMethods.GetResource("lblbuttonOK");
            buttonCancel.Content = StaticMethods.GetResource("lblbuttonCancel");
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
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
            // ActualWidth and ActualHeight hold real sizes only once layout has run, which is why
            // centring happens in Loaded; e.g. parent Left 100, Width 800, dialog 400 wide gives
            // Left 100 + (800 - 400) / 2 = 300.
            this.Left = parentWindow.Left + (parentWindow.Width - this.ActualWidth) / 2;
            this.Top = parentWindow.Top + (parentWindow.Height - this.ActualHeight) / 2;
            buttonOK.Focus();
        }

        public static int ShowWnd()
        {
            DeleteWindow window = new DeleteWindow();
            // ShowDialog returns a nullable bool, so a close that does not set DialogResult to
            // true falls through to 0.
            if (window.ShowDialog() == true)
            {
                if (chkbox_status)
                {
                    return 2;
                }
                return 1;
            }
            return 0;
        }
        private void WindowDragMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Dragging starts only from the top 40 units of the window, the title-bar area.
                if (Mouse.GetPosition(this).Y < 40)
                {
                    DragMove();
                }
            }
        }

        private void OncheckBoxdelprogramChecked(object sender, RoutedEventArgs e)
        {
            if (checkBoxdelprogram.IsChecked == true)
            {
                chkbox_status = true;
            }
            else
            {
                chkbox_status = false;
            }
        }
    }
}
