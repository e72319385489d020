/*
 * Window code for the debug window. It places each new window near the bottom-right of the primary
 * screen and keeps the most recently constructed one in Instance. Its static helpers either write
 * to that window or open extra windows on their own threads, and writes are moved onto the owning
 * window's thread.
 */
using System.Windows;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Windows.Controls;

namespace Logger.Views
{
    /// <summary>
    /// Логика взаимодействия для DebugWindow.xaml
    /// </summary>
    public partial class DebugWindow : Window
    {
        public static DebugWindow Instance { get; set; }

        public DebugWindow()
        {
            InitializeComponent();
            var screen = Screen.PrimaryScreen.Bounds;
            // Offsets come from the primary screen's size, so on 1920x1080 this gives Left 1370
            // and Top 630.
            Left = screen.Width - 550;
            Top = screen.Height - 450;

            // Each construction overwrites Instance, so it refers to the newest window.
            Instance = this;

            ButtonClose.Click += ButtonClose_Click;
        }

        public static void CreateAndShow(string str)
        {
            if (Instance == null)
                new DebugWindow();
            if (!Instance.Dispatcher.CheckAccess())
            {
                // Runs this method again on the window's own thread and waits for it to finish.
                Instance.Dispatcher.Invoke(new System.Action(() => CreateAndShow(str)));
                return;
            }
            string text = Instance.TextBoxDebugInfo.Text;
            // New text goes before the old text with no separator, so "a" added over "b" gives
            // "ab".
            string val = str + text;

            Instance.TextBoxDebugInfo.Text = val;
            Instance.Show();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {

        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        public static void StartNewView()
        {
            var thread = new Thread(() => {
                var view = new DebugWindow();
                // Ends this thread's dispatcher loop once the window closes.
                view.Closed += (s, a) => view.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);

                view.Show();
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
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

        private void SetInstance(Window w)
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

        private void TextBoxDebugInfo_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the newest text in view after each change.
            TextBoxDebugInfo.ScrollToEnd();
            ScrollViewerTextBox.ScrollToEnd();
        }
    }
}
