/*
 * An Image that shows one of two pictures: UnselectSource normally, and SelectSource when Select
 * equals 1. Source is rebuilt as a new BitmapImage only when UnselectSource or Select changes.
 * Changing SelectSource alone leaves the picture as it is, so set it before Select becomes 1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Presenter.Controls
{
    internal class ShiftImage : Image
    {
        public static readonly DependencyProperty SelectSourceProperty = DependencyProperty.Register("SelectSource", typeof(Uri), typeof(ShiftImage), new FrameworkPropertyMetadata(new PropertyChangedCallback(ShiftImage.OnSelectSourceChanged)));
        public static readonly DependencyProperty UnselectSourceProperty = DependencyProperty.Register("UnselectSource", typeof(Uri), typeof(ShiftImage), new FrameworkPropertyMetadata(new PropertyChangedCallback(ShiftImage.OnUnselectSourceChanged)));
        /// <summary>
        /// Select is a uint with no default given, so it starts at 0 and its callback fires only on
        /// a change to another value. Any value other than 1 shows the unselected image.
        /// </summary>
        public static readonly DependencyProperty SelectProperty = DependencyProperty.Register("Select", typeof(uint), typeof(ShiftImage), new FrameworkPropertyMetadata(new PropertyChangedCallback(ShiftImage.OnSelectChanged)));

        public Uri SelectSource
        {
            get
            {
                return (Uri)base.GetValue(ShiftImage.SelectSourceProperty);
            }
            set
            {
                base.SetValue(ShiftImage.SelectSourceProperty, value);
            }
        }
        public Uri UnselectSource
        {
            get
            {
                return (Uri)base.GetValue(ShiftImage.UnselectSourceProperty);
            }
            set
            {
                base.SetValue(ShiftImage.UnselectSourceProperty, value);
            }
        }

        public uint Select
        {
            get
            {
                return (uint)base.GetValue(ShiftImage.SelectProperty);
            }
            set
            {
                base.SetValue(ShiftImage.SelectProperty, value);
            }
        }

        /// <summary>
        /// Shows the unselected image whenever UnselectSource changes, even while Select is 1.
        /// </summary>
        private static void OnUnselectSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ShiftImage shiftImage = (ShiftImage)sender;
            shiftImage.Source = new BitmapImage(shiftImage.UnselectSource);
        }

        private static void OnSelectSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnSelectChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ShiftImage shiftImage = (ShiftImage)sender;
            // A null SelectSource or UnselectSource here makes the BitmapImage constructor throw,
            // so both URIs must be set before Select changes.
            if ((uint)e.NewValue == 1u)
            {
                shiftImage.Source = new BitmapImage(shiftImage.SelectSource);
            }
            else
            {
                shiftImage.Source = new BitmapImage(shiftImage.UnselectSource);
            }
        }
    }
}
