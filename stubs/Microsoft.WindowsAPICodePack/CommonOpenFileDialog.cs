// Stand-in for WindowsAPICodePack's CommonOpenFileDialog: a folder picker handing on to WPF's OpenFolderDialog.
using System;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel,
    }

    public class CommonOpenFileDialog : IDisposable
    {
        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>Only folders are picked here: ConfigEditor opens this dialog for folders alone.</summary>
        public bool IsFolderPicker { get; set; }

        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            var dialog = new OpenFolderDialog { Title = Title, InitialDirectory = InitialDirectory };
            if (dialog.ShowDialog() != true)
            {
                return CommonFileDialogResult.Cancel;
            }
            FileName = dialog.FolderName;
            return CommonFileDialogResult.Ok;
        }

        public void Dispose()
        {
        }
    }
}
