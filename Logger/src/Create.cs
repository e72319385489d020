/*
 * Keeps one debug window on the calling thread and either appends text to it or replaces it with a
 * new window that shows only the given text.
 */
using Logger.Views;

namespace Logger
{
    public static class Create
    {
        private static DebugWindow CurrentWindow { get; set; }

        public static void AndShow(string str)
        {
            if (CurrentWindow != null)
            {
                CurrentWindow.Activate();
                // If activation did not make the window active, the reference is replaced by a new
                // window and the earlier text is not carried over.
                if (CurrentWindow.IsActive)
                {
                    // Builds on the text box's current text plus a newline, then writes through
                    // the view model so the binding shows the result.
                    string val = CurrentWindow.TextBoxDebugInfo.Text + "\n" + str;
                    ((DebugWindowViewModel)CurrentWindow.DataContext).DebugInfo = val;
                    CurrentWindow.Show();
                }
                else
                {
                    var window = new DebugWindow();
                    CurrentWindow = window;
                    var debugWindowViewModel = new DebugWindowViewModel();
                    debugWindowViewModel.DebugInfo = str;
                    CurrentWindow.DataContext = debugWindowViewModel;
                    window.Show();
                }
            }
            else
            {
                var window = new DebugWindow();
                CurrentWindow = window;
                var debugWindowViewModel = new DebugWindowViewModel();
                debugWindowViewModel.DebugInfo = str;
                CurrentWindow.DataContext = debugWindowViewModel;
                window.Show();
            }
        }
    }
}
