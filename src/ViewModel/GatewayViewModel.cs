/*
 * Exposes a GatewayModel to the UI as bindable reactive properties, collections and commands.
 * Scalar settings are two-way synchronized text fields that are parsed and validated before they
 * reach the model. The three item lists (MQTT brokers, HTTP endpoints, syslog servers) are
 * projected into child view models, and each list keeps a flag recording whether any child has an
 * error. HasError folds the field errors and the list flags into one value. The constructor also
 * installs delegates on the model, so that model-side add, edit and delete operations can open the
 * matching edit dialog or a confirmation box without referencing the view layer.
 */
using System;
using System.Linq;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using ConfigEditor.Model;
using MvvmDialogs;
using ConfigEditor.View;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive.Linq;
using System.Collections.Generic;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace ConfigEditor.ViewModel
{
    public class GatewayViewModel: ObservableObject
    {
        /// <summary>
        /// Shared by every command and by the dialog delegates assigned at the end of the
        /// constructor; the model's Add, Edit and Delete methods rely on those delegates to talk to
        /// the user.
        /// </summary>
        private GatewayModel _model;
        public GatewayViewModel(GatewayModel model)
        {
            _model = model;

            // One-way mirrors of the application-wide Context singleton, so a change there updates
            // bindings here without any explicit refresh.
            DeviceType = Context.Instance.ObserveProperty(x => x.DeviceType).ToReactiveProperty();
            IsSystemMode = Context.Instance.ObserveProperty(x => x.IsSystemMode).ToReactiveProperty();

            // The model value is shown as text and parsed back with uint.Parse. Because
            // ignoreValidationErrorValue is true, text that fails UIntValidation is not written
            // back to the model. For example, "abc" or "-1" stays in the box with an error and the
            // model keeps its last good value, instead of the parse throwing.
            MQTTConnectionTimeout = model.ToReactivePropertyAsSynchronized(
                m => m.MQTTConnectionTimeout, x => x.ToString(), x => uint.Parse(x), ignoreValidationErrorValue: true)
                .SetValidateNotifyError(x => Validations.UIntValidation(x));
            MQTTSendTimeout = model.ToReactivePropertyAsSynchronized(
                m => m.MQTTSendTimeout, x => x.ToString(), x => uint.Parse(x), ignoreValidationErrorValue: true)
                .SetValidateNotifyError(x => Validations.UIntValidation(x));
            // Each broker in the model's collection gets its own MQTTBrokerViewModel, and the
            // projection follows additions and removals in the source collection.
            MQTTBrokers = model.MQTTBrokers.ToReadOnlyReactiveCollection(m => new MQTTBrokerViewModel(m));
            // Starts false, is recomputed from scratch over all current children, and is never set
            // anywhere else.
            HasErrorMQTTBrokers = new ReactiveProperty<bool>();
            // Whenever any child's HasError notifies, the flag is rebuilt by scanning every
            // broker, so a single remaining error keeps it true even if another child just became
            // valid.
            MQTTBrokers.ObserveElementObservableProperty(x => x.HasError).Subscribe(x =>
            {
                HasErrorMQTTBrokers.Value = MQTTBrokers.Any(y => y.HasError.Value);
            });
            // Removal needs its own rescan because deleting the only erroring broker raises no
            // HasError change from the others. Without this, the flag could stay true after the
            // bad entry is gone.
            MQTTBrokers.ObserveRemoveChangedItems().Subscribe(x =>
            {
                HasErrorMQTTBrokers.Value = MQTTBrokers.Any(y => y.HasError.Value);
            });

            HTTPConnectionTimeout = model.ToReactivePropertyAsSynchronized(
                m => m.HTTPConnectionTimeout, x => x.ToString(), x => uint.Parse(x), ignoreValidationErrorValue: true)
                .SetValidateNotifyError(x => Validations.UIntValidation(x));
            HTTPSendTimeout = model.ToReactivePropertyAsSynchronized(
                m => m.HTTPSendTimeout, x => x.ToString(), x => uint.Parse(x), ignoreValidationErrorValue: true)
                .SetValidateNotifyError(x => Validations.UIntValidation(x));
            // Same projection and error tracking as the broker list, applied to HTTP endpoints.
            HTTPEndpoints = model.HTTPEndpoints.ToReadOnlyReactiveCollection(x => new HTTPEndpointViewModel(x));
            HasErrorHTTPEndpoints = new ReactiveProperty<bool>();
            HTTPEndpoints.ObserveElementObservableProperty(x => x.HasError).Subscribe(x =>
            {
                HasErrorHTTPEndpoints.Value = HTTPEndpoints.Any(y => y.HasError.Value);
            });
            HTTPEndpoints.ObserveRemoveChangedItems().Subscribe(x =>
            {
                HasErrorHTTPEndpoints.Value = HTTPEndpoints.Any(y => y.HasError.Value);
            });

            // Parsed as a byte rather than uint, so "256" fails ByteValidation and is kept out of
            // the model, while "255" passes.
            WirelessChannel = model.ToReactivePropertyAsSynchronized(
                m => m.WirelessChannel, x => x.ToString(), x => Byte.Parse(x), ignoreValidationErrorValue: true)
                .SetValidateNotifyError(x => Validations.ByteValidation(x));
            DataReceiveTimeout = model.ToReactivePropertyAsSynchronized(
                m => m.DataReceiveTimeout, x => x.ToString(), x => uint.Parse(x), ignoreValidationErrorValue: true)
                .SetValidateNotifyError(x => Validations.UIntValidation(x));
            StateCheckTimeout = model.ToReactivePropertyAsSynchronized(
                m => m.StateCheckTimeout, x => x.ToString(), x => uint.Parse(x), ignoreValidationErrorValue: true)
                .SetValidateNotifyError(x => Validations.UIntValidation(x));

            // Plain boolean settings need no conversion or validation, so they are synchronized
            // directly with the model.
            IsEnabledWDT = model.ToReactivePropertyAsSynchronized(m => m.IsEnabledWDT);
            IsTracedPayload = model.ToReactivePropertyAsSynchronized(m => m.IsTracedPayload);

            // Same projection and error tracking as the other two lists, applied to syslog
            // servers.
            SyslogServers = model.SyslogServers.ToReadOnlyReactiveCollection(x => new SyslogServerViewModel(x));
            HasErrorSyslogServers = new ReactiveProperty<bool>();
            SyslogServers.ObserveElementObservableProperty(x => x.HasError).Subscribe(x =>
            {
                HasErrorSyslogServers.Value = SyslogServers.Any(y => y.HasError.Value);
            });
            SyslogServers.ObserveRemoveChangedItems().Subscribe(x =>
            {
                HasErrorSyslogServers.Value = SyslogServers.Any(y => y.HasError.Value);
            });

            // Fixed list of MQTT auth choices for a selector, passed through unchanged by the
            // identity mapping.
            MQTTAuthTypeList = DataFactory.BuildMQTTAuthTypes().ToReadOnlyReactiveCollection(x => x);

            // Every command below only delegates to the model. Any exception thrown there,
            // including one raised inside a dialog or confirmation flow, is routed to
            // DialogHelper's error handler instead of escaping the command.
            AddMQTTBrokerCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    _model.AddMQTTBroker();
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this, ex);
                }
            });
            // Takes no parameter; the model's EditMQTTBroker decides which broker is edited.
            EditMQTTBrokerCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    _model.EditMQTTBroker();
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this, ex);
                }
            });
            DeleteMQTTBrokerCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    _model.DeleteMQTTBroker();
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this, ex);
                }
            });

            AddHTTPEndpointCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    _model.AddHTTPEndpoint();
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this, ex);
                }
            });
            EditHTTPEndpointCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    _model.EditHTTPEndpoint();
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this, ex);
                }
            });
            DeleteHTTPEndpointCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    _model.DeleteHTTPEndpoint();
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this, ex);
                }
            });

            AddSyslogServerCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    _model.AddSyslogServer();
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this, ex);
                }
            });
            EditSyslogServerCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    _model.EditSyslogServer();
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this, ex);
                }
            });
            DeleteSyslogServerCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    _model.DeleteSyslogServer();
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this, ex);
                }
            });

            // The model calls this hook with the broker and the full broker list. The edit view
            // model is built from both, and the result is shown as an MQTTBrokerDialog owned by
            // this view model.
            _model.ShowMQTTBrokerDialog = (MQTTBroker mQTTBroker, IEnumerable<MQTTBroker> mQTTBrokers) =>
            {
                return ShowMQTTBrokerDialog(mQTTBroker, mQTTBrokers,
                    (EditMQTTBrokerViewModel vm) => DialogHelper.Instance.DialogService.ShowDialog<MQTTBrokerDialog>(this, vm));
            };
            // Same hook for HTTP endpoints. The dialog's view model receives the endpoint list
            // used by its duplicate-name check on OK.
            _model.ShowHTTPEndpointDialog = (HTTPEndpoint hTTPEndpoint, IEnumerable<HTTPEndpoint> hTTPEndpoints) =>
            {
                return ShowHTTPEndpointDialog(hTTPEndpoint, hTTPEndpoints,
                    (EditHTTPEndpointViewModel vm) => DialogHelper.Instance.DialogService.ShowDialog<HTTPEndpointDIalog>(this, vm));
            };
            _model.ShowSyslogServerDialog = (SyslogServer syslog, IEnumerable<SyslogServer> syslogs) =>
            {
                return ShowSyslogServerDialog(syslog, syslogs,
                    (EditSyslogServerViewModel vm) => DialogHelper.Instance.DialogService.ShowDialog<SyslogServerDialog>(this, vm));
            };
            // Only an OK answer counts as confirmation; any other MessageBoxResult returns false
            // to the model.
            _model.ShowConfirmMessageBox = (message) =>
            {
                return DialogHelper.Instance.ShowConfirmMessageBox(this, message) == MessageBoxResult.OK;
            };
        }

        public ReactiveProperty<DeviceType> DeviceType { get; private set; }
        public ReactiveProperty<bool> IsSystemMode { get; private set; }
        public ReactiveProperty<string> MQTTConnectionTimeout { get; private set; }
        public ReactiveProperty<string> MQTTSendTimeout { get; private set; }
        public ReadOnlyReactiveCollection<MQTTBrokerViewModel> MQTTBrokers { get; private set; }
        public ReactiveProperty<bool> HasErrorMQTTBrokers { get; private set; }
        public ReactiveProperty<string> HTTPConnectionTimeout { get; private set; }
        public ReactiveProperty<string> HTTPSendTimeout { get; private set; }
        public ReadOnlyReactiveCollection<HTTPEndpointViewModel> HTTPEndpoints { get; private set; }
        public ReactiveProperty<bool> HasErrorHTTPEndpoints { get; private set; }
        public ReactiveProperty<string> WirelessChannel { get; private set; }
        public ReactiveProperty<string> DataReceiveTimeout { get; private set; }
        public ReactiveProperty<string> StateCheckTimeout { get; private set; }
        public ReactiveProperty<bool> IsEnabledWDT { get; private set; }
        public ReactiveProperty<bool> IsTracedPayload { get; private set; }
        public ReadOnlyReactiveCollection<SyslogServerViewModel> SyslogServers { get; private set; }
        public ReactiveProperty<bool> HasErrorSyslogServers { get; private set; }
        public ReadOnlyReactiveCollection<MQTTAuthType> MQTTAuthTypeList { get; private set; }

        /// <summary>
        /// Created on first access rather than in the constructor. It must not be read before every
        /// property it combines has been assigned, and it is built only once.
        /// </summary>
        private ReactiveProperty<bool> _hasError = null;
        public ReactiveProperty<bool> HasError
        {
            get
            {
                // CombineLatest over the seven validated text fields and the three list flags. The
                // result is true when any of the ten inputs reports an error. For example, a bad
                // WirelessChannel alone makes HasError true, even when every list flag is false.
                return _hasError ?? (_hasError = Observable.CombineLatest(
                    MQTTConnectionTimeout.ObserveHasErrors,
                    MQTTSendTimeout.ObserveHasErrors,
                    HasErrorMQTTBrokers,
                    HTTPConnectionTimeout.ObserveHasErrors,
                    HTTPSendTimeout.ObserveHasErrors,
                    HasErrorHTTPEndpoints,
                    WirelessChannel.ObserveHasErrors,
                    DataReceiveTimeout.ObserveHasErrors,
                    StateCheckTimeout.ObserveHasErrors,
                    HasErrorSyslogServers)
                    .Select(x => x.Any(y => y))
                    .ToReactiveProperty());
            }
        }

        public ReactiveCommand AddMQTTBrokerCommand { get; private set; }
        public ReactiveCommand EditMQTTBrokerCommand { get; private set; }
        public ReactiveCommand DeleteMQTTBrokerCommand { get; private set; }
        public ReactiveCommand AddHTTPEndpointCommand { get; private set; }
        public ReactiveCommand EditHTTPEndpointCommand { get; private set; }
        public ReactiveCommand DeleteHTTPEndpointCommand { get; private set; }
        public ReactiveCommand AddSyslogServerCommand { get; private set; }
        public ReactiveCommand EditSyslogServerCommand { get; private set; }
        public ReactiveCommand DeleteSyslogServerCommand { get; private set; }

        /// <summary>
        /// Static helpers that take the dialog display as a function, so constructing the edit view
        /// model is separate from DialogHelper's dialog service.
        /// </summary>
        private static bool ShowMQTTBrokerDialog(MQTTBroker mQTTBroker, IEnumerable<MQTTBroker> mQTTBrokers, Func<EditMQTTBrokerViewModel, bool?> showDialog)
        {
            var vm = new EditMQTTBrokerViewModel(mQTTBroker, mQTTBrokers);
            // The dialog returns a nullable result. Both null and false become false here, so the
            // model treats only an explicit true as a confirmed edit.
            return showDialog(vm) == true;
        }

        /// <summary>
        /// Mirrors the broker helper: builds an EditHTTPEndpointViewModel and reports true only
        /// when the dialog result is exactly true.
        /// </summary>
        private static bool ShowHTTPEndpointDialog(HTTPEndpoint hTTPEndpoint, IEnumerable<HTTPEndpoint> hTTPEndpoints, Func<EditHTTPEndpointViewModel, bool?> showDialog)
        {
            var vm = new EditHTTPEndpointViewModel(hTTPEndpoint, hTTPEndpoints);
            return showDialog(vm) == true;
        }

        /// <summary>
        /// Same pattern for syslog servers, passing the whole list through to the edit view model
        /// alongside the server being added or edited.
        /// </summary>
        private static bool ShowSyslogServerDialog(SyslogServer syslogServer, IEnumerable<SyslogServer> syslogServers, Func<EditSyslogServerViewModel, bool?> showDialog)
        {
            var vm = new EditSyslogServerViewModel(syslogServer, syslogServers);
            return showDialog(vm) == true;
        }

    }
}
