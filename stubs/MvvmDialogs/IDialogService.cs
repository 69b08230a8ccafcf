// Stand-in for MvvmDialogs' IDialogService: the dialogs ConfigEditor opens from its view models.
using System.ComponentModel;
using System.Windows;
using MvvmDialogs.FrameworkDialogs.OpenFile;

namespace MvvmDialogs
{
    /// <summary>
    /// Only three members here; the library interface also declares Show, ShowSaveFileDialog and
    /// ShowFolderBrowserDialog.
    /// </summary>
    public interface IDialogService
    {
        bool? ShowDialog<T>(INotifyPropertyChanged ownerViewModel, IModalDialogViewModel viewModel) where T : Window, new();

        MessageBoxResult ShowMessageBox(INotifyPropertyChanged ownerViewModel, string messageBoxText, string caption,
            MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult);

        bool? ShowOpenFileDialog(INotifyPropertyChanged ownerViewModel, OpenFileDialogSettings settings);
    }
}
