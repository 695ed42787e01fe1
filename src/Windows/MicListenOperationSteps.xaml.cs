/*
 * Shows a guide window with an instruction image and two labels, placed against the right edge of
 * the primary screen and centred vertically. Show(bool) picks one of two text sets before showing
 * the window, and the constructor moves one label to a different spot for Chinese cultures.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Presenter.Windows
{
    /// <summary>
    /// MicListenOperationSteps.xaml 的交互逻辑
    /// </summary>
    public partial class MicListenOperationSteps : Window
    {
        public MicListenOperationSteps()
        {
            InitializeComponent();
            InitialInternational();
            // For example, a 1920x1080 screen and an 800x600 window give Left 1120 and Top 240.
            this.Left = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - this.Width;
            this.Top = (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - this.Height) / 2;

        }

        private void InitialInternational()
        {
            imageKeys.Source = new BitmapImage(new Uri(StaticMethods.GetBinaryUri("ListenSettings.png")
                , UriKind.RelativeOrAbsolute));
            // The label gets a different margin for Chinese cultures than for all others.
            if (StaticMethods.IsChineseLan(Thread.CurrentThread.CurrentCulture.Name))
            {
                this.promptMicListen.Margin = new Thickness(697,216,0,0);
            }
            else
            {
                this.promptMicListen.Margin = new Thickness(715, 232, 0, 0);
            }
        }

        #region Interface

        /// <summary>
        /// An overload with a flag; true selects the listen texts and false the soft texts, then
        /// the normal Show runs.
        /// </summary>
        public void Show(bool open)
        {
            if (open)
            {
                promptMicListenStepsTips.Content = StaticMethods.GetResource("Lbl_MicListenStepsTips");
                promptMicListen.Content = StaticMethods.GetResource("Lbl_MicListenTips");
            }
            else
            {
                promptMicListenStepsTips.Content = StaticMethods.GetResource("Lbl_MicSoftStepsTips");
                promptMicListen.Content = StaticMethods.GetResource("Lbl_MicSoftTips");
            }
            
            base.Show();
        }


        #endregion



        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Passes the event arguments on to the Window's own OnMouseDown.
            base.OnMouseDown(e);
        }

    }
}
