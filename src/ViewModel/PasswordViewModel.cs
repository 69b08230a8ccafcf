/*
 * Drives a modal password prompt: the entered text syncs into a PasswordModel. OK either closes
 * the dialog with a true result, or reports the error and asks the view through the messenger to
 * refocus the password box.
 */
using System;

using ConfigEditor.Model;

using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace ConfigEditor.ViewModel
{
    using MvvmDialogs;
    using Microsoft.Toolkit.Mvvm.Messaging;
    using Microsoft.Toolkit.Mvvm.Messaging.Messages;

    class PasswordViewModel : Microsoft.Toolkit.Mvvm.ComponentModel.ObservableObject, IModalDialogViewModel
    {
        public ReactiveProperty<string> Password { get; private set;}

        public ReactiveProperty<bool> CloseTrigger { get; private set;}

        public ReactiveCommand OKCommand { get; private set;}

        private PasswordModel _model = new PasswordModel();

        /// <summary>
        /// Starts as false, so a dialog closed without a successful OK reports false.
        /// </summary>
        private bool? _dialogResult = false;

        public PasswordViewModel()
        {
            CloseTrigger = new ReactiveProperty<bool>();
            Password = _model.ToReactivePropertyAsSynchronized(m => m.Password);
            OKCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    _model.PasswordValidation();
                    // DialogResult is set before CloseTrigger, so the result is already true when
                    // the view reacts to the close request.
                    this.DialogResult = true;
                    CloseTrigger.Value = true;
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this , ex);
                    OnFocusPasswordBox();
                }
            });
        }

        public bool? DialogResult
        {
            get
            {
                return _dialogResult;
            }

            private set
            {
                this.SetProperty(ref _dialogResult , value);
            }
        }

        private void OnFocusPasswordBox()
        {
            // Any recipient registered on the default weak-reference messenger for this message
            // type receives it.
            WeakReferenceMessenger.Default.Send(new FocusPasswordBoxMessage());
        }

        /// <summary>
        /// Passwordボックスへのフォーカス要求メッセージ
        /// </summary>
        public class FocusPasswordBoxMessage : RequestMessage<int>
        {
        }
    }
}
