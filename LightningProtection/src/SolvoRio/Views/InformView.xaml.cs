/*
 * Shows an information message, optionally with a progress bar, in a small window near the bottom
 * centre of the screen under the pointer, and closes it after a delay. It keeps its own static
 * list, separate from ErrorView's, so a new InformView closes only earlier InformViews. The
 * countdown of AppMain.InformViewDuration seconds is cancelled by pointer movement and restarted
 * when the pointer leaves. On a tick the window fades out over about one second and closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using WinForms = System.Windows.Forms;

namespace LightningProtection.Views
{
    // Специальный класс для отображения информационных сообщений в плагине
    public partial class InformView : Window
    {
        private static List<InformView> InformViews { get; set; }
        private DispatcherTimer Timer { get; set; }
        public InformView(string message, int progress, bool progressVisibility)
        {
            if (InformViews != null)
            {
                foreach (var item in InformViews)
                {
                    try
                    {
                        CloseWindowSafe(item);
                    }
                    catch
                    {
                    }
                }
            }

            // A null message is shown as empty text instead of being passed on to TextInform.
            if (message == null)
                message = string.Empty;

            InitializeComponent();
            RestorePositionOnScreen();

            ButtonClose.Click += ButtonClose_Click;

            TextInform.Text = message;
            // The progress value is given to the bar whether or not the bar is shown.
            ProgressBar.Value = progress;

            // The bar is set to Collapsed rather than Hidden, so when it is not shown it takes no
            // room in the layout.
            if (progressVisibility == true)
                ProgressBar.Visibility = Visibility.Visible;
            else
                ProgressBar.Visibility = Visibility.Collapsed;

            MouseMove += InformView_MouseMove;
            MouseLeave += InformView_MouseLeave;

            StartCloseTimer(this);

            // The list is made on first use and then grows with each instance, so the next
            // constructor can close them all.
            if (InformViews == null)
            {
                InformViews = new List<InformView>() { this };
            }
            else
            {
                InformViews.Add(this);
            }
        }
        private void InformView_MouseLeave(object sender, MouseEventArgs e)
        {
            StartCloseTimer(this);
        }
        private void InformView_MouseMove(object sender, MouseEventArgs e)
        {
            if (Timer != null)
            {
                Timer.Stop();
                Timer.Tick -= TimerTick;
                Timer = null;
            }
        }

        public void RestorePositionOnScreen()
        {
            // Picks the screen that contains the mouse pointer, so on several monitors the message
            // appears where the pointer is.
            WinForms.Screen screen = WinForms.Screen.FromPoint(System.Windows.Forms.Cursor.Position);

            if (screen != null)
            {
                double width_window = this.Width;
                double height_window = this.Height;

                // WorkingArea is in device pixels; Left and Top are device-independent units.
                var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
                // Working-area pixels are divided by the DPI scale, so 1920 pixels at 125% scaling
                // become 1920 / 1.25 = 1536 units.
                double width_screen = screen.WorkingArea.Size.Width / dpi.DpiScaleX;
                double height_screen = screen.WorkingArea.Size.Height / dpi.DpiScaleY;
                double left_screen = screen.WorkingArea.Left / dpi.DpiScaleX;

                this.Left = (width_screen / 2) - (width_window / 2) + left_screen;
                // With a working-area bottom of 800 and a window height of 120, Top = 800 - 324 =
                // 476. This leaves the window's bottom edge 1.7 heights above the working area's
                // bottom.
                this.Top = screen.WorkingArea.Bottom / dpi.DpiScaleY - height_window * 2.7;

                this.Width = width_window;
                this.Height = height_window;

                WindowState = WindowState.Normal;
            }
        }
        private void ButtonClose_Click(object sender, RoutedEventArgs e) => Close();
        private void CloseWindowSafe(Window w)
        {
            if (w.Dispatcher.CheckAccess())
            {
                w.Close();
            }
            else
            {
                // Invoke waits until the window's own thread has run Close, so each earlier window
                // is closed before the loop moves on.
                w.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(w.Close));
            }
        }

        public void StartCloseTimer(InformView view)
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(AppMain.InformViewDuration);
            timer.Tick += TimerTick;
            timer.Start();

            Timer = timer;
        }
        private void TimerTick(object sender_timer, EventArgs e)
        {
            DispatcherTimer dispatcherTimer = (DispatcherTimer)sender_timer;
            // The timer is stopped and unsubscribed before the fade, so this timer cannot start
            // the fade again.
            dispatcherTimer.Stop();
            dispatcherTimer.Tick -= TimerTick;
            
            ClosingWithAnimation();
        }
        private void Window_MouseDown(object sender, MouseButtonEventArgs e) { if (e.ChangedButton == MouseButton.Left) DragMove(); }
        private void ClosingWithAnimation()
        {
            var anim = new DoubleAnimation
            {
                To = 0,
                BeginTime = TimeSpan.FromSeconds(0.5),
                Duration = TimeSpan.FromSeconds(0.5),
                FillBehavior = FillBehavior.Stop,
            };
            // Opacity is forced to 0 here because FillBehavior.Stop would restore it when the
            // animation ends, showing the window again just before it closes.
            anim.Completed += (s, e) =>
            {
                this.Opacity = 0;
                Close();
            };
            this.BeginAnimation(UIElement.OpacityProperty, anim);
        }
    }
}
