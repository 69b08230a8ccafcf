// Stand-in for MvvmDialogs' OpenFileDialogSettings: what the open-file dialog starts from, and the file chosen.
namespace MvvmDialogs.FrameworkDialogs.OpenFile
{
    public class OpenFileDialogSettings
    {
        public string FileName { get; set; } = "";

        public string Filter { get; set; } = "";
    }
}
