// Test shim of WPF's MessageBox: WPF does not run here, and a method that names MessageBox cannot run
// without it even where it shows none. The tests load it in place of PresentationFramework.
namespace System.Windows
{
    public enum MessageBoxResult { None = 0, OK = 1 }

    public static class MessageBox
    {
        /// <summary>The text shown last, for a test to read.</summary>
        public static string LastText { get; private set; }

        public static MessageBoxResult Show(string messageBoxText)
        {
            LastText = messageBoxText;
            return MessageBoxResult.OK;
        }
    }
}
