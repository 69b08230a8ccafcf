/*
 * Gives view models one shared place to show message boxes, file pickers and folder pickers, and
 * to report exceptions. Create must run once, before anything reads Instance, to store the
 * IDialogService. Message boxes and file dialogs then go through that service, while folder
 * browsing opens a Windows API Code Pack folder picker directly. The text of each message box is
 * logged before it is shown.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;
using MvvmDialogs;
using MvvmDialogs.FrameworkDialogs.OpenFile;
using ConfigEditor.Model;

namespace ConfigEditor.ViewModel
{
    public class DialogHelper
    {
        private static DialogHelper _instance;
        private IDialogService _dialogService;

        /// <summary>
        /// Throws until Create has run, so a view model built before startup wiring fails on its
        /// first dialog call.
        /// </summary>
        public static DialogHelper Instance
        {
            get
            {
                if( _instance == null)
                {
                    throw new NullReferenceException();
                }
                return _instance;
            }
        }
        
        public IDialogService DialogService
        {
            get { return _dialogService; }
        }
        
        private DialogHelper() { }

        /// <summary>
        /// A second call throws and leaves the first instance and its dialog service in place, so
        /// the service cannot be swapped later.
        /// </summary>
        public static void Create(IDialogService dialogService)
        {
            if(_instance != null)
            {
                throw new ApplicationException();
            }
            _instance = new DialogHelper();
            _instance._dialogService = dialogService;
        }

        /// <summary>
        /// Logs the exception, then shows an error box. With no message the box shows ex.Message
        /// alone. With message "Save failed" and ex.Message "Access denied" it shows "Save failed",
        /// a blank line, then "(Access denied)".
        /// </summary>
        public void ErrorHandler(INotifyPropertyChanged ownerViewModel, Exception ex, string message = "")
        {
            AppLog.Error(ex);
            ShowErrorMessageBox(ownerViewModel, string.IsNullOrEmpty(message) ? ex.Message : $"{message}\n\n({ex.Message})");
        }

        public void ShowErrorMessageBox(INotifyPropertyChanged ownerViewModel, string message)
        {
            ShowMessageBox(ownerViewModel, message, AppConst.DisplayAppName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
        }

        public void ShowWarningMessageBox(INotifyPropertyChanged ownerViewModel, string message)
        {
            ShowMessageBox(ownerViewModel, message, AppConst.DisplayAppName, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None);
        }

        public void ShowSimpleMessageBox(INotifyPropertyChanged ownerViewModel, string message)
        {
            ShowMessageBox(ownerViewModel, message, AppConst.DisplayAppName, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
        }

        /// <summary>
        /// Shows OK and Cancel with Cancel as the default result, so callers test the returned
        /// value against OK.
        /// </summary>
        public MessageBoxResult ShowConfirmMessageBox(INotifyPropertyChanged ownerViewModel, string message)
        {
            return ShowMessageBox(ownerViewModel, message, AppConst.DisplayAppName, MessageBoxButton.OKCancel, MessageBoxImage.Information, MessageBoxResult.Cancel);
        }

        /// <summary>
        /// Every message box helper ends here. It logs the text, passes all arguments unchanged to
        /// the stored dialog service and returns that service's result.
        /// </summary>
        public MessageBoxResult ShowMessageBox(INotifyPropertyChanged ownerViewModel, 
            string messageBoxText, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None, 
            MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            AppLog.Info($"[MessageBox] {messageBoxText}");
            return _instance._dialogService.ShowMessageBox(ownerViewModel, messageBoxText, caption, button, icon, defaultResult);
        }

        public bool? ShowOpenFileDialog(INotifyPropertyChanged ownerViewModel, OpenFileDialogSettings settings)
        {
            return _instance._dialogService.ShowOpenFileDialog(ownerViewModel, settings);
        }

        /// <summary>
        /// Returns the chosen path, or an empty string when the dialog result is false or null. The
        /// path is read back from the same settings object handed to the service.
        /// </summary>
        public string ShowOpenFileDialog(INotifyPropertyChanged ownerViewModel, string filename, string filter)
        {
            var setting = new OpenFileDialogSettings
            {
                FileName = filename,
                Filter = filter,
            };
            if( Instance.ShowOpenFileDialog(ownerViewModel, setting) != true)
            {
                return "";
            }
            return setting.FileName;
        }

        public string ShowFolderBrowserDialog(INotifyPropertyChanged ownerViewModel, string description, string selectedPath)
        {
            // The using block disposes the picker on every return path, including the early
            // empty-string return.
            using (CommonOpenFileDialog dialog = new CommonOpenFileDialog
            {
                Title = description,
                InitialDirectory = selectedPath,
                IsFolderPicker = true,
            })
            {
                // Anything but OK, such as closing the picker, yields an empty string rather than
                // the starting path.
                if(dialog.ShowDialog() != CommonFileDialogResult.Ok)
                {
                    return "";
                }
                return dialog.FileName;
            }
        }

    }
}
