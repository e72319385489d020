/*
 * Shows an error message in a small window near the bottom centre of the screen under the pointer,
 * then closes it after a delay. A new instance first closes all earlier ones held in a static
 * list. A timer counts AppMain.InformViewDuration seconds, moving the pointer over the window
 * cancels it, and leaving the window starts a new one. On a tick the window fades out and closes.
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
    // Специальный класс для отображения уведомлений об ошибках в плагине
    public partial class ErrorView : Window
    {
        /// <summary>
        /// Shared by every ErrorView and separate from InformView's list. Entries are added here
        /// but never removed.
        /// </summary>
        private static List<ErrorView> ErrorViews { get; set; }
        private DispatcherTimer Timer { get; set; }
        public ErrorView(string message)
        {
            if (ErrorViews != null)
            {
                // Any exception from closing an earlier window is swallowed, so the loop goes on
                // and this window still opens.
                foreach (var item in ErrorViews)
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

            InitializeComponent();
            RestorePositionOnScreen();

            ButtonClose.Click += ButtonClose_Click;

            TextInform.Text = message;
            
            MouseMove += InformView_MouseMove;
            MouseLeave += InformView_MouseLeave;
            
            StartCloseTimer(this);

            if (ErrorViews == null)
            {
                ErrorViews = new List<ErrorView>() { this };
            }
            else
            {
                ErrorViews.Add(this);
            }
        }
        
        private void InformView_MouseLeave(object sender, MouseEventArgs e)
        {
            StartCloseTimer(this);
        }
        private void InformView_MouseMove(object sender, MouseEventArgs e)
        {
            // Cancels and detaches the pending countdown, so the message stays while the pointer
            // is over the window.
            if (Timer != null)
            {
                Timer.Stop();
                Timer.Tick -= TimerTick;
                Timer = null;
            }
        }
        
        public void RestorePositionOnScreen()
        {
            WinForms.Screen screen = WinForms.Screen.FromPoint(WinForms.Cursor.Position);

            if (screen != null)
            {
                double width_window = this.Width;
                double height_window = this.Height;
            
                // WorkingArea is in device pixels; Left and Top are device-independent units.
                var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
                double width_screen = screen.WorkingArea.Size.Width / dpi.DpiScaleX;
                double height_screen = screen.WorkingArea.Size.Height / dpi.DpiScaleY;
                double left_screen = screen.WorkingArea.Left / dpi.DpiScaleX;

                // Centres the window horizontally on that screen. For example, a 1920-pixel
                // working area at 150% scaling is 1280 units, so a 400-unit window on a screen
                // whose left edge is 0 gets Left = 640 - 200 = 440.
                this.Left = (width_screen / 2) - (width_window / 2) + left_screen;
                // Puts the window's bottom edge 1.7 window heights above the working area's
                // bottom. For example, a bottom of 720 and a height of 100 give Top = 720 - 270 =
                // 450.
                this.Top = screen.WorkingArea.Bottom / dpi.DpiScaleY - height_window * 2.7;

                this.Width = width_window;
                this.Height = height_window;
            
                WindowState = WindowState.Normal;
            }
        }
        private void ButtonClose_Click(object sender, RoutedEventArgs e) => Close();
        private void CloseWindowSafe(Window w)
        {
            // Closes the window directly when called on its own thread, and otherwise marshals
            // Close to that thread and waits for it with Invoke.
            if (w.Dispatcher.CheckAccess())
            {
                w.Close();
            }
            else
            {
                w.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(w.Close));
            }
        }
        
        public void StartCloseTimer(ErrorView view)
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(AppMain.InformViewDuration);
            timer.Tick += TimerTick;
            timer.Start();

            Timer = timer;
        }
        private void TimerTick(object sender, EventArgs e)
        {
            DispatcherTimer dispatcherTimer = (DispatcherTimer)sender;
            // Stopping the timer and unsubscribing makes each timer fire at most once, so one
            // countdown starts only one fade.
            dispatcherTimer.Stop();
            dispatcherTimer.Tick -= TimerTick;

            ClosingWithAnimation();
        }
        private void ClosingWithAnimation()
        {
            var anim = new DoubleAnimation
            {
                To = 0,
                BeginTime = TimeSpan.FromSeconds(0.5),
                Duration = TimeSpan.FromSeconds(0.5),
                FillBehavior = FillBehavior.Stop,
            };
            anim.Completed += (s, a) =>
            {
                // FillBehavior.Stop puts Opacity back to its base value when the animation ends,
                // so Opacity is set to 0 by hand first to avoid a flash before the window closes.
                this.Opacity = 0;
                Close();
            };
            this.BeginAnimation(UIElement.OpacityProperty, anim);
        }
        
        private void Window_MouseDown(object sender, MouseButtonEventArgs e) { if (e.ChangedButton == MouseButton.Left) DragMove(); }
    }
}
