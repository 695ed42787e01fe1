/*
 * A TabItem that stores two image URIs, one for the selected state and one for the unselected
 * state, as dependency properties so they can be set or bound in markup.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Presenter.Controls
{
    internal class TabPage : TabItem
    {
        public static readonly DependencyProperty SelectSourceProperty = DependencyProperty.Register("SelectSource", typeof(Uri), typeof(TabPage), new FrameworkPropertyMetadata(new PropertyChangedCallback(TabPage.OnImageSourceChanged)));
        public static readonly DependencyProperty UnselectSourceProperty = DependencyProperty.Register("UnselectSource", typeof(Uri), typeof(TabPage), new FrameworkPropertyMetadata(new PropertyChangedCallback(TabPage.OnImageSourceChanged)));

        public Uri SelectSource
        {
            get
            {
                return (Uri)base.GetValue(TabPage.SelectSourceProperty);
            }
            set
            {
                base.SetValue(TabPage.SelectSourceProperty, value);
            }
        }

        public Uri UnselectSource
        {
            get
            {
                return (Uri)base.GetValue(TabPage.UnselectSourceProperty);
            }
            set
            {
                base.SetValue(TabPage.UnselectSourceProperty, value);
            }
        }

        /// <summary>
        /// Both properties share this callback, which does nothing, so setting either one only
        /// stores the value and this class changes no part of the tab's appearance.
        /// </summary>
        private static void OnImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
