// Working replacement of Microsoft.WindowsAPICodePack's CommonOpenFileDialog as the family-loading window uses it: a folder picker, shown with the Windows Forms folder dialog.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { None = 0, Ok = 1, Cancel = 2 }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; } = "";
        /// <summary>The folder the user chose.</summary>
        public string FileName { get; private set; } = "";

        public CommonFileDialogResult ShowDialog()
        {
            using var dialog = new FolderBrowserDialog { InitialDirectory = InitialDirectory, SelectedPath = FileName };
            if (dialog.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
            FileName = dialog.SelectedPath;
            return CommonFileDialogResult.Ok;
        }
    }
}
