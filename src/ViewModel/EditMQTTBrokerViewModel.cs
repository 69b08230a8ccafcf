/*
 * Backs a modal dialog for editing one MQTT broker. The constructor wraps the broker in an
 * MQTTBrokerViewModel for field editing and wires commands to EditMQTTBrokerModel. That model also
 * gets a delegate for opening the file browser, so it can choose certificate and key files without
 * touching the UI. OK closes the dialog only after field validation and a name-duplicate check
 * both pass. Any exception in a command is routed to DialogHelper's error handler instead of
 * escaping.
 */
using ConfigEditor.Model;
using MvvmDialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;

namespace ConfigEditor.ViewModel
{
    public class EditMQTTBrokerViewModel : Microsoft.Toolkit.Mvvm.ComponentModel.ObservableObject, IModalDialogViewModel
    {
        /// <summary>
        /// Holds the dialog's logic: the duplicate-name check and the certificate, private key and
        /// root CA file selection.
        /// </summary>
        private EditMQTTBrokerModel _model = new EditMQTTBrokerModel();
        public EditMQTTBrokerViewModel(MQTTBroker mQTTBroker, IEnumerable<MQTTBroker> mQTTBrokers)
        {
            // Mirrors the shared Context's IsSystemMode flag, so the view follows mode changes
            // made elsewhere.
            IsSystemMode = Context.Instance.ObserveProperty(x => x.IsSystemMode).ToReactiveProperty();
            MQTTBroker = new MQTTBrokerViewModel(mQTTBroker);
            MQTTBrokers = mQTTBrokers;

            OKCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    AppLog.Info("[EditMQTTBroker] OKCommand");

                    // Both checks throw instead of returning, so the catch below shows the message
                    // and DialogResult stays false, which keeps the dialog open.
                    if (MQTTBroker.HasError.Value)
                    {
                        throw new System.ApplicationException("入力値に誤りがあります。");
                    }
                    // Compares the edited name against the MQTTBrokers sequence passed in; a true
                    // result means the name is already taken.
                    if (_model.NameDuplicateCheck(MQTTBroker.Name.Value, MQTTBrokers))
                    {
                        throw new System.ApplicationException("既に登録されている識別名です。");
                    }
                    // Raises a property change, which MvvmDialogs uses through
                    // IModalDialogViewModel to close the modal dialog with a positive result.
                    DialogResult = true;
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this, ex, "");
                }
            });

            SelectedCertFileCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    // Passes the raw broker model, not the MQTTBroker view model, so the model
                    // writes the chosen path directly to the broker object.
                    _model.SelectedCertFile(mQTTBroker);
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this, ex, "");
                }
            });

            SelectedPrivKeyFileCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    _model.SelectedPrivKeyFile(mQTTBroker);
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this, ex, "");
                }
            });

            SelectedRootCAFileCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    _model.SelectedRootCAFile(mQTTBroker);
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this, ex, "");
                }
            });

            // Set after the commands are built, but commands only run on user action, so the
            // delegate is in place first; this view model is the dialog owner.
            _model.ShowFileBrowserDialog = (filename, filter) =>
            {
                return DialogHelper.Instance.ShowOpenFileDialog(this, filename, filter);
            };
        }
        public ReactiveProperty<bool> IsSystemMode { get; private set; }

        public MQTTBrokerViewModel MQTTBroker { get; private set; }

        public IEnumerable<MQTTBroker> MQTTBrokers { get; private set; }

        public ReactiveCommand OKCommand { get; private set; }

        public ReactiveCommand SelectedCertFileCommand { get; private set; }
        public ReactiveCommand SelectedPrivKeyFileCommand { get; private set; }
        public ReactiveCommand SelectedRootCAFileCommand { get; private set; }

        /// <summary>
        /// Starts as false, so a dialog closed any other way reports a negative result.
        /// </summary>
        private bool? _dialogResult = false;
        public bool? DialogResult
        {
            get => _dialogResult;
            private set => SetProperty(ref _dialogResult, value);
        }
    }
}
