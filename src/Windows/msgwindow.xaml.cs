/*
 * Shows a modal message box whose title, body and button captions are resource keys looked up
 * through StaticMethods.GetResource. The constructor chooses the icon from the icon type and
 * places one, two or three buttons on a canvas according to the button kind. Show builds the
 * window, blocks in ShowDialog and returns return_value, which each button handler sets before
 * closing. OnLoaded centres the box over the application's main window once its measured size is
 * known, and gives OK the keyboard focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Presenter.Windows
{
    /// <summary>
    /// MsgWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MsgWnd : Window
    {
        /// <summary>
        /// Set only by the three button handlers; if the window is closed any other way it keeps
        /// its default value, and that is what Show returns.
        /// </summary>
        public MSGBOX_RET return_value
        {
            get;
            set;
        }

        public MsgWnd(string Title, string msg, MSG_ICON_TYPE type, MSGBOX_BTN btn)
        {
            Topmost = true;
            InitializeComponent();
            MessageTitle.Content = StaticMethods.GetResource(Title);
            
            MsgText.Text = StaticMethods.GetResource(msg);
            buttonOK.Content = StaticMethods.GetResource("lblbuttonOK");
            buttonCancel.Content = StaticMethods.GetResource("lblbuttonCancel");
            buttonQuit.Content = StaticMethods.GetResource("lblbuttonQuit");

            // Only OK, ERROR and WARNING have their own image; every other icon type falls back to
            // the info image.
            if (type == MSG_ICON_TYPE.MSG_ICON_OK)
            {
                MsgTypeIcon.Source = new BitmapImage(new Uri(StaticMethods.GetResourceUri(@"msg_icon_ok.png"), UriKind.RelativeOrAbsolute));
            }
            else if (type == MSG_ICON_TYPE.MSG_ICON_ERROR)
            {
                MsgTypeIcon.Source = new BitmapImage(new Uri(StaticMethods.GetResourceUri(@"msg_icon_error.png"), UriKind.RelativeOrAbsolute));
            }
            else if (type == MSG_ICON_TYPE.MSG_ICON_WARNING)
            {
                MsgTypeIcon.Source = new BitmapImage(new Uri(StaticMethods.GetResourceUri(@"msg_icon_warning.png"), UriKind.RelativeOrAbsolute));
            }
            else
            {
                MsgTypeIcon.Source = new BitmapImage(new Uri(StaticMethods.GetResourceUri(@"msg_icon_info.png"), UriKind.RelativeOrAbsolute));
            }

            // Relies on the declaration order of MSGBOX_BTN: any kind before OKCANCEL gets a
            // single centred OK button, OKCANCEL gets two, and anything after it gets three.
            // Positions use the Width set in markup because layout has not run yet, and every gap
            // assumes all buttons are as wide as buttonOK.
            if (btn < MSGBOX_BTN.MSG_BTN_OKCANCEL)
            {
                buttonOK.SetValue(Canvas.LeftProperty, (this.Width - this.buttonOK.Width) / 2d);
                buttonCancel.Visibility = Visibility.Hidden;
                buttonQuit.Visibility = Visibility.Hidden;
                buttonOK.Visibility = Visibility.Visible;
            }
            else if (btn == MSGBOX_BTN.MSG_BTN_OKCANCEL)
            {
                // Splits the free space into three equal gaps: with a 400 wide window and 100 wide
                // buttons each gap is 200/3, about 66.7, so Cancel sits at 66.7 and OK at 233.3.
                buttonCancel.SetValue(Canvas.LeftProperty, (this.Width - this.buttonOK.Width * 2) / 3d);
                buttonOK.SetValue(Canvas.LeftProperty, (this.Width - this.buttonOK.Width * 2) * 2d / 3 + this.buttonOK.Width);
                buttonCancel.Visibility = Visibility.Visible;
                buttonQuit.Visibility = Visibility.Hidden;
                buttonOK.Visibility = Visibility.Visible;
            }
            else
            {
                // Four equal gaps for three buttons, ordered Cancel, Quit, OK from the left: with
                // 400 and 100 each gap is 25, giving 25, 150 and 275.
                buttonCancel.SetValue(Canvas.LeftProperty, (this.Width - this.buttonOK.Width * 3) / 4d);
                buttonQuit.SetValue(Canvas.LeftProperty, (this.Width - this.buttonOK.Width * 3) * 2d / 4 + this.buttonOK.Width);
                buttonOK.SetValue(Canvas.LeftProperty, (this.Width - this.buttonOK.Width * 3) * 3d / 4 + 2 * this.buttonOK.Width);
                buttonCancel.Visibility = Visibility.Visible;
                buttonQuit.Visibility = Visibility.Visible;
                buttonOK.Visibility = Visibility.Visible;
            }
        }

        void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult ends ShowDialog; return_value tells the buttons apart, since Cancel and
            // Quit both set false.
            DialogResult = true;
            return_value = MSGBOX_RET.MSGBOX_RET_OK;
            Close();
        }

        void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            return_value = MSGBOX_RET.MSGBOX_RET_CANCEL;
            Close();
        }

        void buttonQuit_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            return_value = MSGBOX_RET.MSGBOX_RET_QUIT;
            Close();
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            Window ParentWindow = System.Windows.Application.Current.MainWindow;
            // ActualWidth and ActualHeight are measured by the time Loaded fires; the box is
            // centred on the main window, not on an owner.
            this.Left = ParentWindow.Left + (ParentWindow.Width - this.ActualWidth) / 2;
            this.Top = ParentWindow.Top + (ParentWindow.Height - this.ActualHeight) / 2;
            buttonOK.Focus();
        }

        public static MSGBOX_RET? Show(string Title, string msg, MSG_ICON_TYPE type, MSGBOX_BTN btn_type)
        {
            MsgWnd msgbox = new MsgWnd(Title, msg, type, btn_type);
            msgbox.ShowDialog();
            return msgbox.return_value;
        }
        public static MSGBOX_RET? Show(string Title, string msg, MSG_ICON_TYPE type)
        {
            MsgWnd msgbox = new MsgWnd(Title, msg, type, MSGBOX_BTN.MSG_BTN_OK);
            msgbox.ShowDialog();
            return msgbox.return_value;
        }

        private void WindowDragMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // Only the top 40 pixels act as a drag bar; the left-button check comes first
                // because DragMove needs that button held down.
                if (Mouse.GetPosition(this).Y < 40)
                    DragMove();
            }
        }
    }

}
