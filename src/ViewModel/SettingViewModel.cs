/*
 * Backs a modal settings dialog for the configuration backup folder. The folder text stays in sync
 * with SettingModel and is checked as an existing folder. Each command forwards to the model and
 * sends any exception to DialogHelper.ErrorHandler. The model also receives a folder-picker
 * delegate that goes through DialogHelper with this view model as owner.
 */
using System;
using ConfigEditor.Model;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using MvvmDialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace ConfigEditor.ViewModel
{
    public class SettingViewModel : ObservableObject, IModalDialogViewModel
    {
        public ReactiveProperty<string> ConfigBackupDir { get; private set; }
        public ReactiveCommand SelectConfigBackupDirCommand { get; private set; }
        public ReactiveCommand OkCommand { get; private set; }
        public ReactiveCommand LoadedCommand { get; private set; }

        /// <summary>
        /// Starts false and becomes true only after OkCommand has saved successfully; the dialog
        /// service reads it through IModalDialogViewModel.
        /// </summary>
        private bool? _dialogResult = false;
        public bool? DialogResult
        {
            get => _dialogResult;
            private set => SetProperty(ref _dialogResult, value);
        }

        public SettingViewModel(ConfigEditor.Model.SettingModel model)
        {
            ConfigBackupDir = model.ToReactivePropertyAsSynchronized(m => m.ConfigBackupDir)
                .SetValidateNotifyError(x => Validations.ExistFolderValidation(x));
            SelectConfigBackupDirCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    AppLog.Info("[Setting] SelectConfigBackupDirCommand");
                    model.SelectConfigBackupDir();
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this, ex);
                }
            });
            OkCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    AppLog.Info("[Setting] OkCommand");
                    // An invalid folder becomes an exception so it takes the same error-box path
                    // as a failed Save, and DialogResult stays false.
                    if (ConfigBackupDir.HasErrors)
                    {
                        throw new ApplicationException("入力値に誤りがあります。");
                    }
                    model.Save();
                    DialogResult = true;
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this, ex);
                }
            });
            LoadedCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    // Runs when the view loads. A failure here is reported through ErrorHandler
                    // rather than thrown back to the view.
                    model.Setup();
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this, ex);
                }
            });
            // Returns the picked folder, or an empty string when the picker is not confirmed.
            model.ShowFolderBrowserDialog = (desc, path) =>
            {
                return DialogHelper.Instance.ShowFolderBrowserDialog(this, desc, path);
            };
        }
    }
}
