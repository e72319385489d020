// Test shim of WPF's MessageBox: WPF does not run here, and a method that names MessageBox cannot run
// without it even where it shows none. The tests load it in place of PresentationFramework.
namespace System.Windows
{
    public enum MessageBoxResult { None = 0, OK = 1, Yes = 6, No = 7 }
    public enum MessageBoxButton { YesNo = 4 }
    public enum MessageBoxImage { Question = 32 }

    public static class MessageBox
    {
        /// <summary>The user's answer to the questions asked, as a test sets it.</summary>
        public static MessageBoxResult Answer { get; set; } = MessageBoxResult.None;

        /// <summary>The text shown last, for a test to read.</summary>
        public static string LastText { get; private set; }

        public static MessageBoxResult Show(string messageBoxText)
        {
            LastText = messageBoxText;
            return MessageBoxResult.OK;
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) => Answer;
    }
}
