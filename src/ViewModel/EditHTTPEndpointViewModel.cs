/*
 * Backs the modal dialog that edits a single HTTP endpoint. The endpoint is wrapped in an
 * HTTPEndpointViewModel for binding. OKCommand sets DialogResult to true only after the wrapped
 * fields report no errors and the name passes the model's duplicate check against the supplied
 * list. Any failure is raised as an ApplicationException and shown through DialogHelper, so the
 * dialog stays open with DialogResult unchanged.
 */
using System.Collections.Generic;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using MvvmDialogs;
using ConfigEditor.Model;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;

namespace ConfigEditor.ViewModel
{
    class EditHTTPEndpointViewModel: ObservableObject, IModalDialogViewModel
    {
        EditHTTPEndpointModel _model = new EditHTTPEndpointModel();

        public EditHTTPEndpointViewModel(HTTPEndpoint hTTPEndpoint, IEnumerable<HTTPEndpoint> hTTPEndpoints)
        {
            IsSystemMode = Context.Instance.ObserveProperty(x => x.IsSystemMode).ToReactiveProperty();
            HTTPEndpoint = new HTTPEndpointViewModel(hTTPEndpoint);
            HTTPEndpoints = hTTPEndpoints;

            OKCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    AppLog.Info("[EditHTTPEndpoint] OKCommand");
                    // Field-level validation is checked first, so the duplicate check below only
                    // ever sees a name that already passed its own rules.
                    if (HTTPEndpoint.HasError.Value)
                    {
                        throw new ApplicationException("入力値に誤りがあります。");
                    }
                    // A true result is treated as a clash with a name already in HTTPEndpoints,
                    // and the OK is rejected with a message saying the identifier is already
                    // registered.
                    if (_model.NameDuplicateCheck(HTTPEndpoint.Name.Value, HTTPEndpoints))
                    {
                        throw new ApplicationException("既に登録されている識別名です。");
                    }
                    DialogResult = true;
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this, ex);
                }
            });
        }

        public ReactiveProperty<bool> IsSystemMode { get; private set; }
        public HTTPEndpointViewModel HTTPEndpoint { get; private set; }
        public IEnumerable<HTTPEndpoint> HTTPEndpoints { get; private set; }
        public ReactiveCommand OKCommand { get; private set; }

        /// <summary>
        /// Starts as false rather than null, so a caller testing the result against true sees an
        /// unconfirmed edit until OKCommand succeeds.
        /// </summary>
        private bool? _dialogResult = false;
        public bool? DialogResult
        {
            get { return _dialogResult; }
            private set { SetProperty(ref _dialogResult, value); }
        }

    }
}
