/*
 * Shows a short message window, each on its own STA thread whose dispatcher loop ends when the
 * window closes. StartCloseTimer makes a window fade out and then close by itself. The fade runs
 * from one to one and a half seconds, and the timer closes the window at one and a half seconds.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace Logger.Views
{
    /// <summary>
    /// Логика взаимодействия для LogWindow.xaml
    /// </summary>
    public partial class LogWindow : Window
    {
        private static List<LogWindow> LogWindows { get; set; }

        public LogWindow(string message)
        {
            InitializeComponent();
            TBInfo.Text = message;
            ButtonClose.Click += ButtonClose_Click;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void CloseWindowSafe(Window w)
        {
            if (w.Dispatcher.CheckAccess())
            {
                w.Close();
            }
            else
            {
                w.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(w.Close));
            }
        }

        public void StartCloseTimer(LogWindow view)
        {
            // The timer attaches to the dispatcher of the thread that calls this method, so Tick
            // runs there, and that has to be the window's thread for Close to work.
            var dt = new DispatcherTimer
            {
                Interval = System.TimeSpan.FromSeconds(1.5)
            };
            dt.Tick += TimerTick;
            dt.Start();
            AnimationFadingOutStart(view);
        }

        private void TimerTick(object sender, System.EventArgs e)
        {
            var dt = (DispatcherTimer)sender;
            dt.Stop();
            // Stopping the timer and removing the handler makes it fire only once.
            dt.Tick -= TimerTick;
            // Closes this window, not the view passed to StartCloseTimer.
            Close();
        }

        private void AnimationFadingOutStart(LogWindow view)
        {
            if (view != null)
            {
                // FillBehavior.Stop returns opacity to its base value when the animation ends, so
                // Completed sets Opacity to 0 to keep the window hidden until it closes.
                var da = new DoubleAnimation()
                {
                    To = 0,
                    BeginTime = System.TimeSpan.FromSeconds(1),
                    Duration = System.TimeSpan.FromSeconds(0.5),
                    FillBehavior = FillBehavior.Stop
                };
                da.Completed += (object s, System.EventArgs a) => { view.Opacity = 0; };
                view.BeginAnimation(OpacityProperty, da);
            }
        }

        public static void ShowLogView(string message)
        {
            var thread = new Thread(() =>
            {
                var view = new LogWindow(message);
                // Ends Dispatcher.Run below once the window closes, which lets the thread exit.
                view.Closed += (s, a) => view.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                view.Show();
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
