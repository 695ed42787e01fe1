/*
 * Shows a borderless, topmost, nearly clear window over one monitor where the user draws ink. It
 * works either as a plain laser-style pen or, in stylus mark mode, with a toolbar of pens, eraser,
 * selection, background colours, zoom, undo, open and save. SceneOpen sizes and shows the window
 * and SceneClose hides it again; closing is always cancelled, so the same instance is reused.
 * Zooming puts a screenshot into bgImage and sets the scaler and translater transforms.
 * originalStrokes keeps every stroke in unzoomed coordinates, so the visible strokes can be
 * rebuilt at any scale and must be copied back after each change. While the canvas is transparent,
 * a one-shot timer and SetFocustoForgroundHandle keep handing activation back to the window that
 * was in front.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Forms;
using System.Windows.Media;
using Microsoft.Win32;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using Presenter;
using System.Drawing;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;
using ToolTip = System.Windows.Controls.ToolTip;
using System.Diagnostics;
using System.Windows.Shapes;



namespace Presenter
{
    public partial class SelfMarkup : System.Windows.Window
    {
        /// <summary>
        /// True between a successful SceneOpen and SceneClose; Keydown, SceneClose and SceneOpen
        /// test it, so a cmd 1 open while the window is shown is ignored.
        /// </summary>
        private bool opened = false;

        /// <summary>
        /// Monitor the window covers. SceneOpen keeps the previous one when passed null, so the
        /// first open needs a non-null screen; its DeviceName and Bounds drive both screenshot
        /// paths.
        /// </summary>
        private Screen screen;

        /// <summary>
        /// Current pen colour in System.Drawing form, converted component by component into a WPF
        /// colour for inkDA and the colour button.
        /// </summary>
        private System.Drawing.Color color;

        /// <summary>
        /// The single DrawingAttributes object set as the canvas default in the constructor;
        /// SceneOpen and InkDA_Refresh change it in place, which changes the pen for strokes drawn
        /// afterwards.
        /// </summary>
        private DrawingAttributes inkDA;

        /// <summary>
        /// Set from bit 0 of SceneOpen's param: true gives the toolbar, the hidden system cursor
        /// and zoom, false gives the plain laser-style pen.
        /// </summary>
        private bool isStylusMarkMode = false;

        /// <summary>
        /// Window that was in front when SceneOpen ran, or that TimeoutHandler later found in
        /// front; activation is handed back to it and SceneClose restores it.
        /// </summary>
        private IntPtr ForgroundWinHandle;

        /// <summary>
        /// One-shot 100 ms timer: TimeoutHandler stops it on its first tick, and HaveKeyup and
        /// OpenSetForegroundWindowTimer start it only when it is not already running.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer TimeoutTimer;

        /// <summary>
        /// Previous and current tool buttons; SetPreviousControlFocus switches back to the previous
        /// one, which is how the eraser reverts after one gesture.
        /// </summary>
        private Button PrevFocusControl;
        private Button CurFocusControl;
        /// <summary>
        /// Only the two pen buttons are stored here; InkDA_Refresh and OnInk_StrokesCollected use
        /// it to choose between the round pen and the 15 by 30 highlighter.
        /// </summary>
        private Button CurFocusPen; // Penbutton related focusing , mark or select

        /// <summary>
        /// Every stroke in unzoomed canvas coordinates with unscaled widths. Ink_Zoom rebuilds the
        /// visible strokes from it, so each change to the visible strokes has to be copied back
        /// here.
        /// </summary>
        private StrokeCollection originalStrokes;
        /// <summary>
        /// Last screenshot from Screen_Capture, shown through bgImage while zoomed.
        /// </summary>
        private BitmapSource bkscreenBitmap;

        /// <summary>
        /// Zoom state: NORMAL, then WILLZOOM once the zoom button arms it, ZOOMING while a held
        /// press grows the scale, and ZOOMED after release, pinch or wheel; the zoom button and
        /// RefreshZoomButton return it to NORMAL.
        /// </summary>
        private INK_STAT stat_zooming;
        /// <summary>
        /// Editing mode saved whenever the canvas is switched to None for zooming or a multi-finger
        /// gesture, and put back on release.
        /// </summary>
        private InkCanvasEditingMode old_ink_edit_mode;
        /// <summary>
        /// Upper bound on scaler.ScaleX for wheel and pinch zoom; also the stop test in
        /// zoomTimeoutHandler.
        /// </summary>
        private const uint MAX_ZOOMRATION = 8;

        /// <summary>
        /// Created anew on each zooming press; ticks every 40 ms until the matching mouse-up or
        /// touch-up stops it.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer zoomTimer;

        /// <summary>
        /// Updated on every drag move, so each move adds only the distance since the last event.
        /// </summary>
        private Point _mouseDownPosition;  // indicate the mouse down postion of the groupboxbar
        /// <summary>
        /// Top-left margin of the toolbar while it is dragged, copied from GroupBoxBar.Margin when
        /// the drag starts.
        /// </summary>
        private Point CurGroupboxbarPosition;

        private bool isTouchDown;

        /// <summary>
        /// False only while Ink_Zoom has a screenshot queued; OnInk_ManipulationDelta ignores pinch
        /// deltas until it is true again.
        /// </summary>
        bool bMutexRefresh;

        /// <summary>
        /// use setforgrouncwindow to set forground window
        /// </summary>
        const bool switchforgourndwindow = true;

        private bool disposedValue;

        /// <summary>
        /// Returns true, meaning the key was taken, only while the window is open. It then wipes
        /// the visible strokes and, in stylus mode with a zoom active, drops the screenshot and
        /// resets the transforms to scale 1 with no offset.
        /// </summary>
        public bool Keydown(Hook.KeyboardHook.VKeys key)
        {
            if (opened)
            {
                inkCanv.Strokes.Clear();
                if (isStylusMarkMode)
                {
                    if (scaler.ScaleX != 1)
                    {
                        bgImage.Visibility = Visibility.Hidden;
                        bgImage.Source = null;
                        scaler.ScaleX = scaler.ScaleY = 1;
                        translater.X = translater.Y = 0;
                        System.GC.Collect();
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// After a key is released the timer runs once, to re-check which window is in front and
        /// hand activation back (see TimeoutHandler).
        /// </summary>
        public void HaveKeyup()
        {
            if (TimeoutTimer.IsEnabled == false)
                TimeoutTimer.Start();
        }

        public SelfMarkup()
        {
            InitializeComponent();
            this.WindowStyle = WindowStyle.None;
            this.AllowsTransparency = true;
            // With AllowsTransparency, fully transparent pixels are not hit-tested, so an alpha of
            // 0x01 instead of 0 keeps the window looking clear while it still receives pointer
            // input over its whole area.
            this.Background = new SolidColorBrush(Color.FromArgb(0x01, 0x00, 0x00, 0x00));
            this.Left = 0;
            this.Top = 0;
            // Zero size and hidden until SceneOpen sizes the window to a monitor.
            this.Width = 0;
            this.Height = 0;
            this.Topmost = true;
            this.ShowInTaskbar = false;
            this.Visibility = Visibility.Hidden;
            opened = false;
            this.Loaded += new RoutedEventHandler(OnWinLoaded);

            // Laser-style defaults: a 4 by 4 pressure-free pen in the laser colour; SceneOpen
            // overwrites width, height and colour for the mode chosen.
            inkDA = new DrawingAttributes();
            inkDA.Width = 4;
            inkDA.Height = 4;
            inkDA.Color = LocalConfig.GetLaserNSColor();
            inkDA.FitToCurve = false;
            inkDA.IsHighlighter = false;
            inkDA.IgnorePressure = true;
            inkCanv.DefaultDrawingAttributes = inkDA;
            // Erasing removes ink under a 50 by 50 square.
            inkCanv.EraserShape = new RectangleStylusShape(50, 50);
            isStylusMarkMode = false;
            // Both focus fields start on the plain pen, so SetControlFocus can shrink
            // CurFocusControl on its first call.
            CurFocusControl = buttonPen0;
            CurFocusPen =buttonPen0;
            originalStrokes = new StrokeCollection();
            old_ink_edit_mode = InkCanvasEditingMode.Ink;
            InitialInternational();
            // Frame-level touch reports let a second finger take the canvas out of drawing (see
            // Touch_FrameReported).
            Touch.FrameReported += Touch_FrameReported;

            TimeoutTimer = new System.Windows.Threading.DispatcherTimer();
            TimeoutTimer.Tick += new EventHandler(TimeoutHandler);
            TimeoutTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
        }

        /// <summary>
        /// Once a window handle exists, the tool-window bit is OR-ed into the extended style, which
        /// under Win32 keeps the window out of the taskbar and the Alt+Tab list.
        /// </summary>
        private void OnWinLoaded(object sender, RoutedEventArgs e)
        {
            var interop = new System.Windows.Interop.WindowInteropHelper(this);

            int style = NativeMethods.GetWindowLong(interop.Handle, NativeMethods.GWL_EXSTYLE);
            style |= NativeMethods.WS_EX_TOOLWINDOW;
            NativeMethods.SetWindowLong(interop.Handle, NativeMethods.GWL_EXSTYLE, style);
        }

        /// <summary>
        /// Gives each toolbar control a tooltip whose text is looked up by key through
        /// StaticMethods.GetResource.
        /// </summary>
        private void InitialInternational()
        {
            ToolTip tooltipPen0 = new ToolTip();
            tooltipPen0.Content = StaticMethods.GetResource("ToolTipMarkButtonPen0");
            buttonPen0.ToolTip = tooltipPen0;

            ToolTip tooltipPenMark = new ToolTip();
            tooltipPenMark.Content = StaticMethods.GetResource("ToolTipMarkButtonPenMark");
            buttonPenMark.ToolTip = tooltipPenMark;

            ToolTip tooltipErase = new ToolTip();
            tooltipErase.Content = StaticMethods.GetResource("ToolTipMarkButtonErase");
            buttonErase.ToolTip = tooltipErase;

            ToolTip tooltipClear = new ToolTip();
            tooltipClear.Content = StaticMethods.GetResource("ToolTipMarkButtonClear");
            buttonClear.ToolTip = tooltipClear;

            ToolTip tooltipSelect = new ToolTip();
            tooltipSelect.Content = StaticMethods.GetResource("ToolTipMarkButtonSelect");
            buttonSelect.ToolTip = tooltipSelect;

            ToolTip tooltipColor = new ToolTip();
            tooltipColor.Content = StaticMethods.GetResource("ToolTipMarkButtonColor");
            buttonColor.ToolTip = tooltipColor;

            ToolTip tooltipBKColor = new ToolTip();
            tooltipBKColor.Content = StaticMethods.GetResource("ToolTipMarkButtonBKColor");
            comboBKColor.ToolTip = tooltipBKColor;

            ToolTip tooltipZoom = new ToolTip();
            tooltipZoom.Content = StaticMethods.GetResource("ToolTipMarkButtonZoom");
            buttonZoom.ToolTip = tooltipZoom;

            ToolTip tooltipSave = new ToolTip();
            tooltipSave.Content = StaticMethods.GetResource("ToolTipMarkButtonSave");
            buttonSave.ToolTip = tooltipSave;

            ToolTip tooltipClose = new ToolTip();
            tooltipClose.Content = StaticMethods.GetResource("ToolTipMarkButtonClose");
            buttonClose.ToolTip = tooltipClose;

            ToolTip tooltipSize = new ToolTip();
            tooltipSize.Content = StaticMethods.GetResource("ToolTipMarkButtonSize");
            comboBoxLineSize.ToolTip = tooltipSize;

            ToolTip tooltipBack = new ToolTip();
            tooltipBack.Content = StaticMethods.GetResource("ToolTipMarkButtonBack");
            buttonBack.ToolTip = tooltipBack;
        }

        /// <summary>
        /// Show or hide the system cursor
        /// </summary>
        /// <param name="enable"></param>
        private void EnableCursor(bool enable)
        {
            // ShowCursor's display counter shows the cursor at 0 or above. Each loop pass calls
            // ShowCursor twice, and KEEPTIME caps the passes at 100. Showing from -3: the test
            // makes it -2, the body -1, the next test 0, and the loop ends with the cursor shown.
            // Hiding from 0: the test makes it -1 and the loop ends at once with the cursor
            // hidden.
            const int KEEPTIME = 100;
            int cnt = KEEPTIME;

            if (enable)
            {
                while (cnt-- > 0 && NativeMethods.ShowCursor(1) < 0)
                    NativeMethods.ShowCursor(1);
            }
            else
                while (cnt-- > 0 && NativeMethods.ShowCursor(0) >= 0)
                   NativeMethods.ShowCursor(0);
        }

        /// <summary>
        /// Show or Hidden the Markup Control Groupbar
        /// </summary>
        /// <param name="enable"></param>
        private void ShowPaintControl(bool enable)
        {
            // Hidden rather than Collapsed, so the bar keeps its layout size and its Margin-based
            // position.
            if (enable)
                GroupBoxBar.Visibility = Visibility.Visible;
            else
                GroupBoxBar.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Every close request is cancelled so this single window instance survives; SceneClose
        /// hides it instead, and the close button goes through UsbHid.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            base.OnClosing(e);
        }
         

        /// <summary>
        /// Returns false when already closed. Otherwise it undoes what SceneOpen set up: zero size
        /// and hidden, ShowWindow on the Shell_TrayWnd window as the counterpart of the hide in
        /// stylus mode, activation handed back, cursor shown, zoom and zoom icon reset, and
        /// strokes, originalStrokes and the screenshot dropped.
        /// </summary>
        public bool SceneClose()
        {
            if (false == opened)
                return false;

            opened = false;
            this.Width = 0;
            this.Height = 0;
            this.Visibility = Visibility.Hidden;
            NativeMethods.ShowWindow(NativeMethods.FindWindow("Shell_TrayWnd", null), 9);
            NativeMethods.SetForegroundWindow(ForgroundWinHandle);
            EnableCursor(true);
            scaler.ScaleX = scaler.ScaleY = 1;
            translater.X = translater.Y = 0;

            ImageBrush zoomBrush = new ImageBrush();
            zoomBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(StaticMethods.GetResourceUri(@"mark_zoomin.png"), UriKind.RelativeOrAbsolute));
            buttonZoom.Background = zoomBrush;

            inkCanv.Strokes.Clear();

            bgImage.Source = null;
            if (originalStrokes != null)
                originalStrokes.Clear();

            // Forces a collection and waits for finalizers, so the dropped screenshot and strokes
            // are reclaimed now.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            return true;
        }

        /// <summary>
        /// Requires PrevFocusControl to be set; SceneOpen seeds it with buttonPen0 in stylus mode.
        /// </summary>
        private void SetPreviousControlFocus()
        {
            SetControlFocus(PrevFocusControl);
        }

        /// <summary>
        /// The chosen button grows to 32 by 32 and the previous one shrinks to 24 by 24, so size
        /// marks the active tool. Pens set Ink mode and become CurFocusPen, erase sets
        /// EraseByPoint, and select sets Select with manipulation off so touch drags reach the
        /// selection. Other buttons leave the editing mode as it is.
        /// </summary>
        private void SetControlFocus(Button btn)
        {
            PrevFocusControl = CurFocusControl;
            CurFocusControl.Width = 24;
            CurFocusControl.Height = 24;
            btn.Width = 32;
            btn.Height = 32;
            CurFocusControl = btn;
            // Re-enabled on every call; only the select branch turns it off again.
            inkCanv.IsManipulationEnabled = true;

            if (btn == buttonPen0 || btn == buttonPenMark)
            {
                CurFocusPen = btn;
                inkCanv.EditingMode = InkCanvasEditingMode.Ink;
            }
            else if (btn == buttonErase)
            {
                inkCanv.EditingMode = InkCanvasEditingMode.EraseByPoint;
            }
            else if (btn == buttonSelect)
            {
                inkCanv.EditingMode = InkCanvasEditingMode.Select;
                inkCanv.IsManipulationEnabled = false;
            }
        }
        
        /// <summary>
        /// cmd 1 performs a full open. Any other cmd reloads the XAML component and clears the
        /// strokes, and only cmd 2 gets past the guard while the window is already open. Bit 0 of
        /// param chooses stylus mark mode over laser mode.
        /// </summary>
        public void SceneOpen(Screen s, uint cmd, uint param)
        {
            if (opened == true && cmd != 2) return;
            isTouchDown = false;
            this.isStylusMarkMode = ((param & 1) != 0) ? true : false;
            // Recorded before this window becomes visible, so it can be reactivated later.
            ForgroundWinHandle = NativeMethods.GetForegroundWindow();
            if (cmd == 1)
            {
                if (s != null)
                    screen = s;

                // Screen.Bounds are in physical pixels, while WPF sizes are in 1/96-inch units. At
                // 144 DPI the factor is 96/144 ≈ 0.667, so a 1920 pixel wide monitor gives a
                // window 1280 units wide.
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                    scaleFactor = 96.0 / graphics.DpiX;

                Left = screen.Bounds.X * scaleFactor;
                Top = screen.Bounds.Y * scaleFactor;

                Width = screen.Bounds.Width * scaleFactor;
                Height = screen.Bounds.Height * scaleFactor;

                // The canvas fills the window; Ink_Zoom and Screen_Capture size against it.
                inkCanv.Width = Width;
                inkCanv.Height = Height;

                scaler.ScaleX = scaler.ScaleY = 1;
                translater.X = translater.Y = 0;


                // Stylus mode takes the saved drawing colour and hides the system cursor; laser
                // mode takes the laser colour and shows a pen cursor.
                if (isStylusMarkMode)
                {
                    color = System.Drawing.Color.FromArgb((int)LocalConfig.GetDrawingColor());
                    inkCanv.UseCustomCursor = false;
                    EnableCursor(false);
                }
                else
                {
                    System.Windows.Media.Color mediaColor = LocalConfig.GetLaserNSColor();
                    color = System.Drawing.Color.FromArgb(mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B); ;
                    inkCanv.UseCustomCursor = true;
                    inkCanv.Cursor = System.Windows.Input.Cursors.Pen;
                }

                inkDA.Color = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
                buttonColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
                // Each open starts with no strokes, no unzoomed copy and no screenshot.
                inkCanv.Strokes.Clear();
                if (originalStrokes != null)
                    originalStrokes.Clear();
                bgImage.Source = null;
                opened = true;

                ShowPaintControl(false);

                InkDA_Refresh();

                if (isStylusMarkMode == true)
                {
                    inkDA.Width = GetlineWidthBySelect();
                    inkDA.Height = inkDA.Width;
                    System.Drawing.Color drawcolor = System.Drawing.Color.FromArgb((int)LocalConfig.GetDrawingColor());
                    inkDA.Color = System.Windows.Media.Color.FromArgb(drawcolor.A, drawcolor.R, drawcolor.G, drawcolor.B);
                    buttonColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
                    // Seeding the previous tool makes SetPreviousControlFocus usable before a
                    // second tool has been picked.
                    PrevFocusControl = buttonPen0;
                    SetControlFocus(buttonPen0);
                    // The taskbar window is hidden so it does not cover the full-monitor canvas;
                    // SceneClose shows it again.
                    NativeMethods.ShowWindow(NativeMethods.FindWindow("Shell_TrayWnd", null), NativeMethods.SW_HIDE);
                    BKColor_Refresh();
                    bgImage.Visibility = Visibility.Hidden;
                    ShowPaintControl(true);

                    // Toolbar centred horizontally and placed 1 unit above the bottom edge. A 1280
                    // by 720 window with a 600 by 40 bar gives a left margin of 340 and a top
                    // margin of 679.
                    this.GroupBoxBar.Margin = new Thickness((this.Width - this.GroupBoxBar.Width) / 2,
                                                               this.Height - this.GroupBoxBar.Height - 1,
                                                               0, 0);
                    inkCanv.IsEnabled = true;
                    this.Visibility = Visibility.Visible;
                }
                else     // Laser
                {
                    // Laser mode draws with a fixed 3 by 3 pen in the laser colour over a
                    // transparent canvas, with no toolbar.
                    inkDA.Width = 3;
                    inkDA.Height = 3;
                    inkDA.Color = LocalConfig.GetLaserNSColor();
                    inkCanv.IsEnabled = true;
                    ShowPaintControl(false);
                    inkCanv.Background = Brushes.Transparent;
                    this.Visibility = Visibility.Visible;
                }
            }
            else
            {
                InitializeComponent();
                inkCanv.Strokes.Clear();
            }
            bMutexRefresh = true;
            // Starts the one-shot timer, which hands activation back to the remembered window
            // while the canvas is transparent.
            OpenSetForegroundWindowTimer();

            stat_zooming = INK_STAT.INK_STAT_NORMAL;
        }

        public void SceneRefresh(object sender, EventArgs e)
        {
        }



        /// <summary>
        /// Reselects the tool and rebuilds inkDA, so width, tip and colour match the chosen pen and
        /// the current zoom.
        /// </summary>
        private void buttonPen0Click(object sender, RoutedEventArgs e)
        {
            SetControlFocus(buttonPen0);
            InkDA_Refresh();
            SetFocustoForgroundHandle();
        }

        private void buttonPenMarkClick(object sender, RoutedEventArgs e)
        {
            SetControlFocus(buttonPenMark);
            InkDA_Refresh();
            SetFocustoForgroundHandle();
        }
        /// <summary>
        /// The eraser lasts one gesture: the mouse-up and touch-up handlers switch back to the
        /// previous tool afterwards.
        /// </summary>
        private void buttonEraseClick(object sender, RoutedEventArgs e)
        {
            SetControlFocus(buttonErase);
            inkCanv.EditingMode = InkCanvasEditingMode.EraseByPoint;
            SetFocustoForgroundHandle();
        }

        /// <summary>
        /// A new width reaches inkDA and applies to strokes drawn after the change; existing
        /// strokes keep their width.
        /// </summary>
        private void OncmbLineSizeChanged(object sender, SelectionChangedEventArgs e)
        {
            InkDA_Refresh();
            SetFocustoForgroundHandle();
        }

        /// <summary>
        /// Refresh the BKColor
        /// </summary>
        private void BKColor_Refresh()
        {
            // Index 1, 2 and 3 give opaque white, black and 0x004040 backgrounds that cover the
            // desktop. Index 0 and any other value give Brushes.Transparent, the object that
            // SetFocustoForgroundHandle and TimeoutHandler compare by reference. Every case drops
            // the zoom screenshot.
            switch (comboBKColor.SelectedIndex)
            {
                default:
                    {
                        inkCanv.Background = Brushes.Transparent;
                        bgImage.Source = null;
                        break;
                    }
                case 1:
                    {
                        inkCanv.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0xff, 0xff, 0xff));
                        bgImage.Source = null;
                        break;
                    }
                case 2:
                    {
                        inkCanv.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0x00, 0x00, 0x00));
                        bgImage.Source = null;
                        break;
                    }
                case 3:
                    {
                        inkCanv.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0x00, 0x40, 0x40));
                        bgImage.Source = null;
                        break;
                    }
            }
        }

        /// <summary>
        /// Switch the BackColor will lost marked graph.
        /// So it will clear all ink.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OncmbBKColorChanged(object sender, SelectionChangedEventArgs e)
        {
            BKColor_Refresh();

            inkCanv.Strokes.Clear();
            if (originalStrokes != null)
                originalStrokes.Clear();

            SetFocustoForgroundHandle();
        }

        private void buttonSelectClick(object sender, RoutedEventArgs e)
        {
            SetControlFocus(buttonSelect);
            // Saved after SetControlFocus has run, so the saved mode is Select; zoom and
            // multi-touch handlers restore to it.
            old_ink_edit_mode = inkCanv.EditingMode;
            SetFocustoForgroundHandle();
        }

        private void buttonClearClick(object sender, RoutedEventArgs e)
        {
            // Both copies are cleared; otherwise the next Ink_Zoom would rebuild the strokes from
            // originalStrokes.
            inkCanv.Strokes.Clear();
            if (originalStrokes != null)
                originalStrokes.Clear();
            SetFocustoForgroundHandle();
        }

        private void buttonBackClick(object sender, RoutedEventArgs e)
        {
            // Undo removes the newest visible stroke, and any exception from the removal is shown
            // in a message box.
            if (inkCanv.Strokes.Count > 0)
            {
                try
                {
                    inkCanv.Strokes.RemoveAt(inkCanv.Strokes.Count - 1);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, Title);
                }
            }
            SetFocustoForgroundHandle();
        }
        private void buttonCloseClick(object sender, RoutedEventArgs e)
        {
            // Closing goes through UsbHid because OnClosing cancels an ordinary Close.
            UsbHid.QuitSelfMarkupWindow();

        }

        private void buttonColorClick(object sender, RoutedEventArgs e)
        {
            // Cancelling the dialog leaves the colour unchanged. On OK the colour is stored as
            // ARGB through LocalConfig, so later opens and InkDA_Refresh pick it up, and it
            // applies to the pen at once.
            ColorDialog cd = new ColorDialog();
            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                color = cd.Color;
                LocalConfig.SetDrawingColor((uint)(color.ToArgb()));
                buttonColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
                inkDA.Color = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
            }
            SetFocustoForgroundHandle();
        }

        /// <summary>
        /// Loads strokes from an Ink Serialized Format file into the canvas. Existing strokes are
        /// cleared first, even when the chosen file is then rejected for lacking the .isf
        /// extension, and any read or parse error appears in a message box.
        /// </summary>
        private void buttonOpenClick(object sender, RoutedEventArgs args)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.CheckFileExists = true;
            dialog.Filter = "Ink Serialized Format (*.isf)|*.isf|All files (*.*)|*.*";
            if ((bool)dialog.ShowDialog(this))
            {
                inkCanv.Strokes.Clear();
                if (originalStrokes != null)
                    originalStrokes.Clear();
                try
                {
                    using (FileStream fs = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read))
                    {
                        if (!dialog.FileName.ToLower().EndsWith(".isf"))
                        {
                            System.Windows.MessageBox.Show("The requested file is not a Ink Serialized Format file\r\n\r\nplease retry",
                                           Title);
                        }
                        else
                        {
                            inkCanv.Strokes = new StrokeCollection(fs);
                            fs.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, Title);
                }
            }
        }

        /// <summary>
        /// Hides the toolbar before the dialog and sleeps 100 ms before it and 300 ms after it, so
        /// the snapshot is taken once the dialog is gone. The monitor is copied at its physical
        /// size, wrapped as a BitmapSource and written with PngBitmapEncoder; its folder is kept as
        /// the next default. The toolbar is shown again whether or not the save succeeds.
        /// </summary>
        private void SaveMarkuptoPicture()
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "Bitmap files (*.bmp)|*.bmp";
            dialog.DefaultExt = ".bmp";
            dialog.FileName = @"Snapshot " + DateTime.Now.ToString("yyyyMMdd HHmmssms") + @".bmp";
            dialog.InitialDirectory = LocalConfig.GetDrawingSavePath();
            this.ShowPaintControl(false);
            System.Threading.Thread.Sleep(100);

            if ((bool)dialog.ShowDialog(this))
            {
                Thread.Sleep(300);  // Catch the image after sleep

                try
                {
                    using (FileStream fs = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write))
                    {
                        System.Windows.Size sz;
                        sz = new System.Windows.Size();
                        // GetMonitorSize fills sz with the device size used for the bitmap, while
                        // Bounds gives the copy origin.
                        NativeMethods.GetMonitorSize(screen.DeviceName, ref sz);

                        using (Bitmap b = new Bitmap((int)sz.Width, (int)sz.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                        using (Graphics g = Graphics.FromImage(b))
                        {

                            g.CopyFromScreen(screen.Bounds.X, screen.Bounds.Y,
                                                       0, 0, b.Size);
                            IntPtr hBitmap = b.GetHbitmap();
                            BitmapSource bmpSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                                                                          IntPtr.Zero, System.Windows.Int32Rect.Empty,
                                                                          BitmapSizeOptions.FromEmptyOptions());
                            // GetHbitmap creates a GDI bitmap that must be freed with DeleteObject
                            // once the BitmapSource has been made from it.
                            NativeMethods.DeleteObject(hBitmap);

                            PngBitmapEncoder encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(bmpSource));
                            encoder.Save(fs);

                            fs.Close();

                            // The chosen folder becomes the dialog's starting folder next time.
                            LocalConfig.SetDrawingSavePath(System.IO.Path.GetDirectoryName(dialog.FileName));
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, Title);
                }
            }
            ShowPaintControl(true);
        }

        private void buttonSaveClick(object sender, RoutedEventArgs e)
        {
            SaveMarkuptoPicture();
            SetFocustoForgroundHandle();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only while the canvas background is the Brushes.Transparent object, that is while
        /// marking directly over the desktop, is the remembered window brought to the front again,
        /// so keyboard input keeps reaching it after a toolbar click. A new brush with a
        /// transparent colour would fail this reference test.
        /// </summary>
        private void SetFocustoForgroundHandle()
        {
            if (inkCanv.Background != System.Windows.Media.Brushes.Transparent)
                return;
            if (NativeMethods.GetForegroundWindow() != ForgroundWinHandle )
                NativeMethods.SetForegroundWindow(ForgroundWinHandle);
        }

        private void OpenSetForegroundWindowTimer()
        {
            if (TimeoutTimer.IsEnabled == false)
                TimeoutTimer.Start(); 
        }

        /// <summary>
        /// Runs once per start. If another window not titled SelfMarkup is now in front, it becomes
        /// the new target; otherwise activation is handed back to the current target. Nothing
        /// happens over an opaque background.
        /// </summary>
        private void TimeoutHandler(object sender, EventArgs e)
        {
            TimeoutTimer.Stop();

            if (inkCanv.Background == System.Windows.Media.Brushes.Transparent)
            {
                IntPtr curForegroundHandle = NativeMethods.GetForegroundWindow();
                if ((curForegroundHandle != ForgroundWinHandle) && (StaticMethods.GetWindowTitle(curForegroundHandle) != "SelfMarkup"))
                {
                   ForgroundWinHandle = curForegroundHandle;
                }
                else
                    SetFocustoForgroundHandle();            
            }
        }

        /// <summary>
        /// With zooming armed, the first press zooms to 1.5 around the pointer and starts
        /// zoomTimer, which multiplies the scale by 1.2 every 40 ms while the press is held: 1.5,
        /// 1.8, 2.16 and so on.
        /// </summary>
        private void OnInk_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (isStylusMarkMode)
                if (stat_zooming == INK_STAT.INK_STAT_WILLZOOM)
                {
                    Point currzoomfocus = Mouse.GetPosition(e.Source as FrameworkElement);
                    Ink_Zoom(1.5, inkCanv, currzoomfocus);

                    zoomTimer = new System.Windows.Threading.DispatcherTimer();
                    zoomTimer.Tick += new EventHandler(zoomTimeoutHandler);
                    zoomTimer.Interval = new TimeSpan(0, 0, 0, 0, 40);
                    zoomTimer.Start();
                    stat_zooming = INK_STAT.INK_STAT_ZOOMING;
                }
        }

        /// <summary>
        /// Touch devices currently down on the canvas, added on TouchDown and removed on TouchUp;
        /// more than one entry marks a multi-finger gesture.
        /// </summary>
        List<TouchDevice> activeTouches = new List<TouchDevice>();
        /// <summary>
        /// WPF units per physical pixel, set in SceneOpen from the primary DPI.
        /// </summary>
        private double scaleFactor = 1.0;

        /// <summary>
        /// While two or more fingers are down, the editing mode is saved and set to None, so the
        /// gesture pans or zooms instead of drawing; OnInk_TouchUp restores it.
        /// </summary>
        private void Touch_FrameReported(object sender, TouchFrameEventArgs e)
        {
            TouchPointCollection tpc = e.GetTouchPoints(null);

            if (activeTouches.Count > 1)
            {
                if (inkCanv.EditingMode != InkCanvasEditingMode.None)
                {
                    old_ink_edit_mode = inkCanv.EditingMode;
                    inkCanv.EditingMode = InkCanvasEditingMode.None;
                }
            } 
        } 

        /// <summary>
        /// Registers the finger, then starts an armed zoom the same way as OnInk_PreviewMouseDown.
        /// </summary>
        private void OnInk_TouchDown(object sender, TouchEventArgs e)
        {
            double touchvalue  = e.GetIntermediateTouchPoints(inkCanv)[0].Size.Width;
            TouchDevice touchDevice = e.TouchDevice;
            if (!activeTouches.Contains(touchDevice))
            {
               activeTouches.Add(touchDevice);
            }

            if (isStylusMarkMode)
            {
                if (stat_zooming == INK_STAT.INK_STAT_WILLZOOM)
                {
                    Point currzoomfocus = Mouse.GetPosition(e.Source as FrameworkElement);
                    Ink_Zoom(1.5, inkCanv, currzoomfocus);

                    zoomTimer = new System.Windows.Threading.DispatcherTimer();
                    zoomTimer.Tick += new EventHandler(zoomTimeoutHandler);
                    zoomTimer.Interval = new TimeSpan(0, 0, 0, 0, 40);
                    zoomTimer.Start();
                    stat_zooming = INK_STAT.INK_STAT_ZOOMING;
               }
            }
        }
               

        /// <summary>
        /// Each tick while ScaleX is below MAX_ZOOMRATION grows the scale by a fifth around the
        /// pointer position relative to the window.
        /// </summary>
        private void zoomTimeoutHandler(object sender, EventArgs e)
        {
            if (scaler.ScaleX < MAX_ZOOMRATION)
            {
                Point currzoomfocus = Mouse.GetPosition(null);
                Ink_Zoom(scaler.ScaleX * 1.2, inkCanv, currzoomfocus);
            }
        }

        /// <summary>
        /// After an erase gesture the previous tool returns and the erased canvas is copied into
        /// originalStrokes; after a select gesture the moved or resized strokes are copied back.
        /// Releasing a held zoom restores the saved editing mode, marks the state ZOOMED and stops
        /// zoomTimer.
        /// </summary>
        private void OnInk_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (isStylusMarkMode)
            {
                if (inkCanv.EditingMode == InkCanvasEditingMode.EraseByPoint)
                {
                    SetPreviousControlFocus();
                    InkStrokesToOriginalStrokes();
                    SetFocustoForgroundHandle();
                }

                if (inkCanv.EditingMode == InkCanvasEditingMode.Select)
                    InkStrokesToOriginalStrokes();
                else if (stat_zooming == INK_STAT.INK_STAT_ZOOMING)
                    if (inkCanv.EditingMode == InkCanvasEditingMode.None)
                    {
                        try
                        {
                            inkCanv.EditingMode = old_ink_edit_mode;
                            stat_zooming = INK_STAT.INK_STAT_ZOOMED;
                            zoomTimer.Stop();
                        }
                        catch
                        {

                        }
                    }
            }
        }
       

        private void OnInk_StrokesErased(object sender, RoutedEventArgs e)
        {
        }

        private void OnInk_SelectionChanged(object sender, EventArgs e)
        {
            SetFocustoForgroundHandle();
        }
       
        /// <summary>
        /// Touch version of OnInk_PreviewMouseUp; its last branch also restores the editing mode
        /// after a multi-finger gesture set it to None.
        /// </summary>
        private void OnInk_TouchUp(object sender, TouchEventArgs e)
        {
            
            TouchDevice touchDevice = e.TouchDevice;
            if (activeTouches.Contains(touchDevice))
            {
                activeTouches.Remove(touchDevice);
            }

            if (isStylusMarkMode)
            {
                if (inkCanv.EditingMode == InkCanvasEditingMode.EraseByPoint)
                {
                    SetPreviousControlFocus();
                    InkStrokesToOriginalStrokes();
                    SetFocustoForgroundHandle();
                }

                if (inkCanv.EditingMode == InkCanvasEditingMode.Select)
                    InkStrokesToOriginalStrokes();
                else if (stat_zooming == INK_STAT.INK_STAT_ZOOMING &&
                            inkCanv.EditingMode == InkCanvasEditingMode.None)
                {
                    inkCanv.EditingMode = old_ink_edit_mode;
                    stat_zooming = INK_STAT.INK_STAT_ZOOMED;
                    zoomTimer.Stop();
                }
                else if (inkCanv.EditingMode == InkCanvasEditingMode.None)
                    inkCanv.EditingMode = old_ink_edit_mode;
            }


            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            isTouchDown = false;
        }

        /// <summary>
        /// Keeps originalStrokes in unzoomed coordinates. Unzoomed, the canvas coordinates already
        /// match, so the whole collection is cloned. Zoomed, only the newest stroke is converted:
        /// its width is reset to the unscaled pen size, then its points are shifted by minus the
        /// offset and divided by the scale. At scale 2 and offset (-400, -300), point (400, 300)
        /// becomes (800, 600) and then (400, 300).
        /// </summary>
        private void OnInk_StrokesCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            if (stat_zooming == INK_STAT.INK_STAT_NORMAL)
                originalStrokes = inkCanv.Strokes.Clone();
            else
            {
                StylusPointCollection stylusPoints = new StylusPointCollection();
                stylusPoints = inkCanv.Strokes[inkCanv.Strokes.Count - 1].StylusPoints.Clone();
                
                DrawingAttributes da = new DrawingAttributes();
                da = inkCanv.Strokes[inkCanv.Strokes.Count - 1].DrawingAttributes.Clone();
                
                Stroke cachedOriginStroke = new Stroke(stylusPoints, da);
                if (CurFocusPen == buttonPen0)
                {
                    cachedOriginStroke.DrawingAttributes.Width = GetlineWidthBySelect();
                    cachedOriginStroke.DrawingAttributes.Height = cachedOriginStroke.DrawingAttributes.Width;
                }
                else
                {
                    cachedOriginStroke.DrawingAttributes.Width = 15;
                    cachedOriginStroke.DrawingAttributes.Height = cachedOriginStroke.DrawingAttributes.Width * 2;
                }

                Matrix m = new Matrix();
                m.Translate(-translater.X, -translater.Y);
               cachedOriginStroke.Transform(m, false);

                // Zeroing the offsets makes m the identity again, so it can be reused for the
                // scale step.
                m.OffsetX = 0;
                m.OffsetY = 0;
                m.Scale(1 / scaler.ScaleX, 1 / scaler.ScaleY);

                cachedOriginStroke.Transform(m,false);

                originalStrokes.Add(cachedOriginStroke);
            }

            SetFocustoForgroundHandle();
        }
                 
        /// <summary>
        /// Refresh the Ink Drawing Attribution
        /// </summary>
        private void InkDA_Refresh()
        {
            // The plain pen takes the selected line width, a round tip and the saved drawing
            // colour; the marker is a 15 by 30 rectangular highlighter in yellow at alpha 0x01.
            // Both sizes are multiplied by the current scale so new ink matches the zoomed
            // strokes, and OnInk_StrokesCollected resets the stored copy to the unscaled size. Any
            // other CurFocusPen leaves inkDA unchanged.
            if (inkDA != null)
            {
                if (CurFocusPen == buttonPen0)
                {
                inkDA.Width = GetlineWidthBySelect();
                inkDA.Height = inkDA.Width;
                inkDA.StylusTip = StylusTip.Ellipse;
                inkDA.IsHighlighter = false;
                inkDA.Width *= scaler.ScaleX;
				inkDA.Height *= scaler.ScaleY;
                    color = System.Drawing.Color.FromArgb((int)LocalConfig.GetDrawingColor());
                    inkDA.Color = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
                }
                else  if (CurFocusPen == buttonPenMark)
                {
                inkDA.Width = 15;
                inkDA.Height = inkDA.Width * 2;
                inkDA.StylusTip = StylusTip.Rectangle;
                inkDA.IsHighlighter = true;
                inkDA.Width *= scaler.ScaleX;
				inkDA.Height *= scaler.ScaleY;
                inkDA.Color = System.Windows.Media.Color.FromArgb(0x01, 255, 255, 0);
            }
        }
        }

        /// <summary>
        /// Transform inkCanv.Strokes unzoomed and save it to originalStrokes
        /// This method should only be invoked after call method Ink_Zoom 
        /// </summary>
        private void InkStrokesToOriginalStrokes()
        {
            // Rebuilds originalStrokes from a clone of every visible stroke and undoes the zoom:
            // widths are divided by the scale, and points are shifted and then divided, as in
            // OnInk_StrokesCollected. At scale 2 a width of 8 becomes 4.
            StrokeCollection temp_strokes = new StrokeCollection();
            StrokeCollection cachedOrigStrokes = inkCanv.Strokes.Clone();
            if (originalStrokes != null)
                originalStrokes.Clear();
            foreach (Stroke s in cachedOrigStrokes)
            {
                s.DrawingAttributes.Width /= scaler.ScaleX;
                s.DrawingAttributes.Height /= scaler.ScaleY;
                
                Matrix m = new Matrix();
                m.Translate(-translater.X, -translater.Y);
                s.Transform(m, false);

                m.OffsetX = 0;
                m.OffsetY = 0;
                m.Scale(1 / scaler.ScaleX, 1 / scaler.ScaleY);
                s.Transform(m, false);

                originalStrokes.Add(s);
            }
        }

        
        /// <summary>
        /// Zoom or Zoom out the print to ink .
        /// This method should be called only after the next conditions:
        /// starting = InkCanvasEditingMode.none , 
        ///  stoping = event MouseUp or TouchUp updating strokecollection
        ///  delta   = fingers ,  mouse location stoping
        /// </summary>
        /// <param name="zoomratio"> The affecting radio set 1.5  the ink will be zoomed in 1.5 times or zoomed out </param>
        /// <param name="targetZoomFocus">Get The zooming focus mouse position</param>
        private void Ink_Zoom(double zoomratio, InkCanvas ink, Point targetZoomFocus)
        {
            // A ratio of 1 or less means leaving zoom: the screenshot is dropped, and further down
            // the ratio is raised to 1.
            if (zoomratio <= 1)
            {
                if (bgImage.Source != null)
                {
                    bgImage.Visibility = Visibility.Hidden;
                    bgImage.Source = null;
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                
                }

               
            }
            else if (bgImage.Source == null)
            {
                // Entering zoom without a screenshot: the old image, the toolbar and the visible
                // ink are removed first, so the capture shows only what lies under the window.
                // originalStrokes still holds the ink.
                bgImage.Visibility = Visibility.Hidden;
                ShowPaintControl(false);           
                inkCanv.Strokes.Clear(); 

                // The capture is queued on the dispatcher from a pool thread and runs after the
                // current handler returns, so this call goes on zooming without the image.
                // bMutexRefresh stays false until the capture has run, which holds back pinch
                // deltas.
                System.Threading.Tasks.Task.Run(() =>
                {
                    bMutexRefresh = false;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Screen_Capture();
                            ShowPaintControl(true);

                            bgImage.Visibility = Visibility.Visible;
                            bMutexRefresh = true;

                            // An empty Invoke at ContextIdle lets pending higher-priority
                            // dispatcher work, such as layout and rendering, run before the
                            // callback ends.
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate {}), System.Windows.Threading.DispatcherPriority.ContextIdle);
                        }
                    ));
                });
               
            }

                // Nothing is zoomed until bgImage has been laid out with a width.
                if (bgImage == null || bgImage.RenderSize.Width == 0)
                    return;

                // Scale and offset are rebuilt from identity on each call, so zoomratio is the
                // absolute scale, not a factor on the current one.
                scaler.ScaleX = scaler.ScaleY = 1;
                translater.X = translater.Y = 0;

                        if (zoomratio < 1)
                            zoomratio = 1;

                        Rect Unzoomrect;
                        if (bgImage.Source != null)
                          Unzoomrect = bgImage.RenderTransform.TransformBounds(new Rect(bgImage.RenderSize));
                        else
                          Unzoomrect = new Rect(this.RenderSize);
                          scaler.ScaleX = zoomratio;
                          scaler.ScaleY = zoomratio;

                        // v = zoomfocus − focus = focus × (ratio − 1) is how far the focus point
                        // moves under scaling; shifting by −v keeps it under the pointer.
                        Point zoomfocus = new Point(targetZoomFocus.X * zoomratio,
                                                targetZoomFocus.Y * zoomratio);

                        Rect zoomrect;
                        Vector v;
                        if (bgImage.Source != null)
                            zoomrect = bgImage.RenderTransform.TransformBounds(new Rect(bgImage.RenderSize));
                        else
                        {
                            zoomrect = new Rect(ink.RenderSize);
                            zoomrect.Width = zoomrect.Width * scaler.ScaleX;
                            zoomrect.Height = zoomrect.Height * scaler.ScaleY;
                        }
                        v = zoomfocus - targetZoomFocus;

                        // Horizontal offset: centred when the zoomed width fits, else clamped so
                        // no gap opens at either edge, else −v. For a canvas 1280 wide at ratio 2,
                        // no screenshot, focus x 400: zoomrect spans 0..2560 and v.X is 400,
                        // neither edge test fires, and translater.X is −400, so x 400 maps to 400
                        // × 2 − 400 = 400. At ratio 1 the widths are equal and the offset is 0.
                        if (zoomrect.Size.Width <= ink.RenderSize.Width)
                            translater.X = (ink.RenderSize.Width - zoomrect.Width) / 2;
                        else if (zoomrect.X - v.X > 0)
                            translater.X = 0;
                        else if ((zoomrect.X + zoomrect.Width - v.X) < ink.RenderSize.Width)
                                translater.X = ink.RenderSize.Width - zoomrect.Size.Width;
                        else
                            translater.X -= v.X;
                
                        if(translater.X > 0 )
                            System.Diagnostics.Trace.WriteLine(string.Format("translater error offset: {0}", translater.X));

                        // Same rule vertically, using the heights.
                        if (zoomrect.Size.Height <= ink.RenderSize.Height)
                            translater.Y = (ink.RenderSize.Height - zoomrect.Height) / 2;
                        else if (zoomrect.Y - v.Y > 0)
                            translater.Y = 0;
                        else if ((zoomrect.Y + zoomrect.Height - v.Y) < ink.RenderSize.Height)
                            translater.Y = ink.RenderSize.Height - zoomrect.Size.Height;
                        else
                            translater.Y -= v.Y;
                    

            // The default pen is rescaled to the new zoom before the strokes are rebuilt.
            InkDA_Refresh();

                        ink.Strokes.Clear();
                
                        // Visible strokes are rebuilt from the unzoomed copy: widths are
                        // multiplied by the scale and points are scaled and then shifted, so (400,
                        // 300) at scale 2 and offset (−400, −300) lands on (400, 300).
                        ink.Strokes = originalStrokes.Clone();
                        foreach (Stroke s in ink.Strokes)
                        {
                                s.DrawingAttributes.Width *= scaler.ScaleX;
                                s.DrawingAttributes.Height *= scaler.ScaleY;

                            Matrix m = new Matrix();
                            m.Scale(scaler.ScaleX, scaler.ScaleY);
                            m.Translate(translater.X, translater.Y);
                            s.Transform(m,false);
                        }
        }
        

 
        /// <summary>
        /// This method is called by event : inkCanv.ManipulationDelta
        ///  when fingers_down_count > 1 then running this method
        ///  so it is a transform arithmetic without zooming
        /// </summary>
        /// <param name="v"></param>
        private void Ink_Transform(Vector v)
        {
            // Pans by v with edge clamps, keeping the offset between the canvas width minus the
            // scaled image width and 0. A canvas and image both 1280 wide at scale 2 allow
            // −1280..0, so an offset of −1000 moved by −500 is clamped to −1280.
            if (translater.X + v.X + bgImage.Width * scaler.ScaleX < inkCanv.Width)
                translater.X = inkCanv.Width - bgImage.Width * scaler.ScaleX;
            else if (translater.X + v.X > 0)
                translater.X = 0;
            else
                translater.X += v.X;

            if (translater.Y + v.Y + bgImage.Height * scaler.ScaleY < inkCanv.Height)
                translater.Y = inkCanv.Height - bgImage.Height * scaler.ScaleY;
            else if (translater.Y + v.Y > 0)
                translater.Y = 0;
            else
                translater.Y += v.Y;

            // The visible strokes are rebuilt from originalStrokes, shifted by the new offset.
            inkCanv.Strokes.Clear();

            inkCanv.Strokes = originalStrokes.Clone();
            foreach (Stroke s in inkCanv.Strokes)
            {
                Matrix m = new Matrix();
                m.Translate(translater.X, translater.Y);
                s.Transform(m, false);
            }
        }

        /// <summary>
        /// Copies the monitor at its physical size from its Bounds origin into a GDI+ bitmap and
        /// converts it to a BitmapSource held in bkscreenBitmap. bgImage shows it stretched to the
        /// canvas size in WPF units. Scale and offset are reset to identity here as well, and the
        /// GDI handle is freed after conversion.
        /// </summary>
        private void Screen_Capture()
        {
            System.Windows.Size mysz = new System.Windows.Size();
            NativeMethods.GetMonitorSize(screen.DeviceName, ref mysz);

            using (Bitmap b = new Bitmap((int)mysz.Width, (int)mysz.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            using (Graphics g = Graphics.FromImage(b))
            {
                g.CopyFromScreen(screen.Bounds.X, screen.Bounds.Y, 0, 0, b.Size);
                IntPtr hBitmap = b.GetHbitmap();
                
                bkscreenBitmap =
                                System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                                                                     IntPtr.Zero, System.Windows.Int32Rect.Empty,
                                                                     BitmapSizeOptions.FromEmptyOptions());

                bgImage.Width = inkCanv.Width;
                bgImage.Height = inkCanv.Height;
                scaler.ScaleX = scaler.ScaleY = 1;
                translater.X = translater.Y = 0;
                bgImage.Source = bkscreenBitmap;
            
                NativeMethods.DeleteObject(hBitmap);
            }
        }

        /// <summary>
        /// From NORMAL the click arms zooming: the None editing mode stops drawing so the next
        /// press zooms (see OnInk_PreviewMouseDown), and the icon changes to zoom-out. From any
        /// other state it unzooms through Ink_Zoom(1), restores the editing mode if zooming was
        /// armed but never used, and returns to NORMAL.
        /// </summary>
        private void buttonZoomClick(object sender, RoutedEventArgs e)
        {
            ImageBrush zoomBrush = new ImageBrush();
            if (stat_zooming == INK_STAT.INK_STAT_NORMAL)
            {
                old_ink_edit_mode = inkCanv.EditingMode;
                inkCanv.EditingMode = InkCanvasEditingMode.None;

                zoomBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(StaticMethods.GetResourceUri(@"mark_zoomout.png"), UriKind.RelativeOrAbsolute));
                buttonZoom.Background = zoomBrush;

                stat_zooming = INK_STAT.INK_STAT_WILLZOOM;
                inkCanv.DefaultDrawingAttributes.Width *= scaler.ScaleX;
                inkCanv.DefaultDrawingAttributes.Height *= scaler.ScaleY;
            }
            else
            {
                zoomBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(StaticMethods.GetResourceUri(@"mark_zoomin.png"), UriKind.RelativeOrAbsolute));
                buttonZoom.Background = zoomBrush;

                Point zoomfocus = Mouse.GetPosition(e.Source as FrameworkElement);
                Ink_Zoom(1, inkCanv, zoomfocus);

                // In ZOOMING and ZOOMED the release handlers have already restored the editing
                // mode.
                if (stat_zooming == INK_STAT.INK_STAT_WILLZOOM)
                    inkCanv.EditingMode = old_ink_edit_mode;
                stat_zooming = INK_STAT.INK_STAT_NORMAL;
                inkCanv.DefaultDrawingAttributes.Width /= scaler.ScaleX;
                inkCanv.DefaultDrawingAttributes.Height /= scaler.ScaleY;
            }

        }


        /// <summary>
        /// Manipulate the ink to zoom in or unfold out
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnInk_ManipulationStarting(object sender, ManipulationStartingEventArgs args)
        {
            // Single-finger manipulation is off, so one finger keeps drawing and only two or more
            // fingers start a manipulation on the canvas.
            args.ManipulationContainer = inkCanv;
            args.IsSingleTouchEnabled = false;
            args.Handled = true;
            base.OnManipulationStarting(args);
        }

        /// <summary>
        /// Only pinches with two or more tracked fingers change the zoom. The new scale is the
        /// pinch factor times the current one and is applied while it stays at or below
        /// MAX_ZOOMRATION: 2 × 1.1 gives 2.2. Drawing is off during the gesture, and the state
        /// becomes ZOOMED, which RefreshZoomButton turns back to NORMAL at scale 1.
        /// </summary>
        private void OnInk_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            UIElement element = e.Source as UIElement;
            MatrixTransform xform = element.RenderTransform as MatrixTransform;
            ManipulationDelta delta = e.DeltaManipulation;

            Point zoomfocus = e.ManipulationOrigin;

            if (!bMutexRefresh)
                return;

            if(activeTouches.Count >1)
            if ((delta.Scale.X != 1 || delta.Scale.Y != 1 ))
            {
                if (delta.Scale.X * scaler.ScaleX <= MAX_ZOOMRATION)
                {
                    if (inkCanv.EditingMode != InkCanvasEditingMode.None)
                    {
                        old_ink_edit_mode = inkCanv.EditingMode;
                        inkCanv.EditingMode = InkCanvasEditingMode.None;
                    }
                    Ink_Zoom(delta.Scale.X * scaler.ScaleX, inkCanv, zoomfocus);
                    stat_zooming = INK_STAT.INK_STAT_ZOOMED;
                    RefreshZoomButton();
                }
            }      

            e.Handled = true;
            base.OnManipulationDelta(e);
        }

        /// <summary>
        /// Marks that a finger has moved on the canvas; OnInk_TouchUp and SceneOpen clear the flag.
        /// </summary>
        private void OnInk_TouchMove(object sender, TouchEventArgs e)
        {
            int count =e.GetIntermediateTouchPoints(inkCanv).Count;
            var touchvalue = e.GetIntermediateTouchPoints(inkCanv)[0].Size.Width;
            isTouchDown = true;
        }


        /// <summary>
        /// zoomratio starts at 1 on every call, so each wheel event multiplies the current scale by
        /// 1.2 going up or 0.8 going down. The pointer is first converted to unzoomed coordinates:
        /// x 400 at scale 2 and offset −400 gives (400 + 400) / 2 = 400. Steps beyond
        /// MAX_ZOOMRATION are ignored, and stepping down from scale 1 gives 0.8, which Ink_Zoom
        /// treats as leaving zoom.
        /// </summary>
        private void OnInk_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            double zoomratio = 1;
            if (e.Delta == 0)
                return;
            // sign is +1 or −1, taken from the direction of Delta.
            double sign = e.Delta / Math.Abs(e.Delta);
            if (zoomratio < 0.8 && sign < 0)
                return;
            if (zoomratio > 20 && sign > 0)
                return;

             zoomratio += sign * 0.2;
            
            if (zoomratio < 0)
                return;

            Point zoomfocus = Mouse.GetPosition(e.Source as FrameworkElement);

            zoomfocus.X = (zoomfocus.X - translater.X) / scaler.ScaleX;
            zoomfocus.Y = (zoomfocus.Y - translater.Y) / scaler.ScaleY;

            if (zoomratio * scaler.ScaleX <= MAX_ZOOMRATION)
            {
                Ink_Zoom(zoomratio * scaler.ScaleX, inkCanv, zoomfocus);
                RefreshZoomButton();
            }
        }

        /// <summary>
        /// Takes the zoom state and icon from the scale: exactly 1 gives NORMAL with the zoom-in
        /// icon, anything else ZOOMED with zoom-out. An armed but unused zoom gets its editing mode
        /// back first.
        /// </summary>
        private void RefreshZoomButton()
        {
            if (stat_zooming == INK_STAT.INK_STAT_WILLZOOM)
                inkCanv.EditingMode = old_ink_edit_mode;
            if (scaler.ScaleX == 1)
            {
                stat_zooming = INK_STAT.INK_STAT_NORMAL;
                ImageBrush zoomBrush = new ImageBrush();
                zoomBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(StaticMethods.GetResourceUri(@"mark_zoomin.png"), UriKind.RelativeOrAbsolute));
                buttonZoom.Background = zoomBrush;
            }
            else
            {
                stat_zooming = INK_STAT.INK_STAT_ZOOMED;
                ImageBrush zoomBrush = new ImageBrush();
                zoomBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(StaticMethods.GetResourceUri(@"mark_zoomout.png"), UriKind.RelativeOrAbsolute));
                buttonZoom.Background = zoomBrush;
            }
        }


        private void OnInk_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        
        /// <summary>
        /// The system cursor, hidden in stylus mode, is shown while the pointer is over the
        /// toolbar.
        /// </summary>
        private void OnGroupboxBarMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            EnableCursor(true);
        }

        private void OnGroupboxBarMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Line width is the combo index plus one: index 0 gives 1 and index 3 gives 4; with no
        /// selection, index −1 gives 0.
        /// </summary>
        private double GetlineWidthBySelect()
        {
            return comboBoxLineSize.SelectedIndex + 1;
        }

        /// <summary>
        /// Queues action at ContextIdle priority and pushes a nested dispatcher frame that ends
        /// once the action has run, so the caller waits while higher-priority work is still
        /// processed.
        /// </summary>
        private void WaitUIThread(Action action)
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                         new DispatcherOperationCallback(delegate
                                         {
                                             action();
                                             frame.Continue = false;
                                             return null;
                                         }), null);
            Dispatcher.PushFrame(frame);
        }




        /// <summary>
        /// A drag starts only when the press is less than 15 units right of the toolbar's left
        /// edge, a grip strip at its start; capturing the mouse keeps moves arriving after the
        /// pointer leaves the bar.
        /// </summary>
        private void OnGroupBoxBarMouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.Control cb = sender as System.Windows.Controls.Control;
            _mouseDownPosition = e.GetPosition(this);
            if (_mouseDownPosition.X - this.GroupBoxBar.Margin.Left < 15)
            {
                CurGroupboxbarPosition.X = this.GroupBoxBar.Margin.Left;
                CurGroupboxbarPosition.Y = this.GroupBoxBar.Margin.Top;
                cb.CaptureMouse();
            }
        }

        /// <summary>
        /// Each move adds the distance since the last event to the saved margin and stores the new
        /// pointer position, so the bar follows the pointer without drift.
        /// </summary>
        private void GroupBoxBarMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Controls.Control cb = sender as System.Windows.Controls.Control;
            // Get the x and y coordinates of the mouse pointer.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point Mouse_pt = Mouse.GetPosition(this);
                if (cb.IsMouseCaptured)
                {
                    CurGroupboxbarPosition.X += Mouse_pt.X - _mouseDownPosition.X;
                    CurGroupboxbarPosition.Y += Mouse_pt.Y - _mouseDownPosition.Y;
                    _mouseDownPosition.X = Mouse_pt.X;
                    _mouseDownPosition.Y = Mouse_pt.Y;

                    this.GroupBoxBar.Margin = new Thickness(CurGroupboxbarPosition.X,
                                                      CurGroupboxbarPosition.Y,
                                                      0, 0);
                }
            }
        }

        /// <summary>
        /// Ends the drag and hands activation back to the remembered window.
        /// </summary>
        private void OnGroupboxBarMouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.Control cb = sender as System.Windows.Controls.Control;
            cb.ReleaseMouseCapture();
            SetFocustoForgroundHandle();
        }

        /// <summary>
        /// Touch version of the grip test. It captures the mouse rather than the touch device, and
        /// GroupBoxBarTouchMove checks that same mouse capture.
        /// </summary>
        private void GroupBoxBarTouchDown(object sender, TouchEventArgs e)
        {
            System.Windows.Controls.Control cb = sender as System.Windows.Controls.Control;
            TouchDevice tchdevice = e.TouchDevice;

            _mouseDownPosition = tchdevice.GetTouchPoint(this).Position;
            if (_mouseDownPosition.X - this.GroupBoxBar.Margin.Left < 15)
            {
                CurGroupboxbarPosition.X = this.GroupBoxBar.Margin.Left;
                CurGroupboxbarPosition.Y = this.GroupBoxBar.Margin.Top;
                cb.CaptureMouse();
            }
        }

        /// <summary>
        /// Moves the bar by the touch delta, as the mouse drag does.
        /// </summary>
        private void GroupBoxBarTouchMove(object sender, TouchEventArgs e)
        {
            System.Windows.Controls.Control cb = sender as System.Windows.Controls.Control;
            // Get the x and y coordinates of the touch point.
            Point Mouse_pt = e.TouchDevice.GetTouchPoint(this).Position;          
            if (cb.IsMouseCaptured)
            {
                CurGroupboxbarPosition.X += Mouse_pt.X - _mouseDownPosition.X;
                CurGroupboxbarPosition.Y += Mouse_pt.Y - _mouseDownPosition.Y;
                _mouseDownPosition.X = Mouse_pt.X;
                _mouseDownPosition.Y = Mouse_pt.Y;

                this.GroupBoxBar.Margin = new Thickness(CurGroupboxbarPosition.X,
                                                  CurGroupboxbarPosition.Y,
                                                  0, 0);
            }

        }

        private void GroupBoxBarTouchUp(object sender, TouchEventArgs e)
        {
            System.Windows.Controls.Control cb = sender as System.Windows.Controls.Control;

            cb.ReleaseMouseCapture();
        }

    }

}
