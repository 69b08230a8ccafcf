// Stand-in for MvvmDialogs' DialogService: shows WPF windows and dialogs owned by the window that shows the owner view model.
using System.ComponentModel;
using System.Linq;
using System.Windows;
using MvvmDialogs.FrameworkDialogs.OpenFile;

namespace MvvmDialogs
{
    public class DialogService : IDialogService
    {
        public bool? ShowDialog<T>(INotifyPropertyChanged ownerViewModel, IModalDialogViewModel viewModel) where T : Window, new()
        {
            var window = new T { DataContext = viewModel, Owner = FindOwner(ownerViewModel) };
            PropertyChangedEventHandler handler = (sender, e) =>
            {
                if (e.PropertyName == nameof(IModalDialogViewModel.DialogResult) && window.IsVisible)
                {
                    window.DialogResult = viewModel.DialogResult;
                }
            };
            viewModel.PropertyChanged += handler;
            try
            {
                return window.ShowDialog();
            }
            finally
            {
                viewModel.PropertyChanged -= handler;
            }
        }

        public MessageBoxResult ShowMessageBox(INotifyPropertyChanged ownerViewModel, string messageBoxText, string caption,
            MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            var owner = FindOwner(ownerViewModel);
            return owner == null
                ? MessageBox.Show(messageBoxText, caption, button, icon, defaultResult)
                : MessageBox.Show(owner, messageBoxText, caption, button, icon, defaultResult);
        }

        public bool? ShowOpenFileDialog(INotifyPropertyChanged ownerViewModel, OpenFileDialogSettings settings)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { FileName = settings.FileName, Filter = settings.Filter };
            var result = dialog.ShowDialog(FindOwner(ownerViewModel));
            if (result == true)
            {
                settings.FileName = dialog.FileName;
            }
            return result;
        }

        /// <summary>
        /// Picks the open window whose DataContext is the owner view model, else the main window,
        /// else null; MvvmDialogs instead looks up registered views and throws when the owner view
        /// is not registered.
        /// </summary>
        private static Window FindOwner(INotifyPropertyChanged ownerViewModel)
        {
            return Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.DataContext == ownerViewModel)
                ?? Application.Current?.MainWindow;
        }
    }
}
