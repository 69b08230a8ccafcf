/*
 * Binds the eth, wlan and LTE interface settings of a NetworkModel to reactive properties for an
 * editing view, and exposes commands that reorder the interface priority list. Address, netmask,
 * gateway and credential fields carry validators that check a value only while its interface is
 * enabled and, for addresses, set to a fixed IP. Subscriptions on those enabling flags re-run the
 * validators whenever a flag changes. HasError folds the listed fields into one error flag. Each
 * command forwards to the model and hands any exception to DialogHelper instead of letting it
 * escape.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reactive.Linq;

using ConfigEditor.Model;


using Microsoft.Win32;

using NJsonSchema;

using Reactive.Bindings;
using Reactive.Bindings.Extensions;

using Validation = ConfigEditor.Model.Validations;

namespace ConfigEditor.ViewModel
{
    public class NetworkViewModel : Microsoft.Toolkit.Mvvm.ComponentModel.ObservableObject
    {
        public ReactiveProperty<bool> CanEdited { get; private set; }

        public ReactiveProperty<DeviceType> DeviceType { get; private set; }

        public ReactiveProperty<bool> IsEnabledEth { get; private set; }

        public ReactiveProperty<bool> IsFixedIPEth { get; private set; }

        public ReactiveProperty<string> IPAddressEth { get; private set; }

        public ReactiveProperty<string> NetmaskEth { get; private set; }

        public ReactiveProperty<string> DefaultGatewayEth { get; private set; }

        public ReactiveProperty<bool> IsEnabledWlan { get; private set; }

        public ReactiveProperty<string> SSID { get; private set; }

        public ReactiveProperty<string> PSK { get; private set; }

        public ReactiveProperty<bool> IsEncrypted { get; private set; }

        public ReactiveProperty<bool> IsFixedIPWlan { get; private set; }

        public ReactiveProperty<string> IPAddressWlan { get; private set; }

        public ReactiveProperty<string> NetmaskWlan { get; private set; }

        public ReactiveProperty<string> DefaultGatewayWlan { get; private set; }

        public ReactiveProperty<bool> IsEnableLTE { get; private set; }

        public ReactiveProperty<string> APN { get; private set; }

        public ReactiveProperty<string> User { get; private set; }

        public ReactiveProperty<string> Password { get; private set; }

        public ReadOnlyReactiveCollection<InterfaceViewModel> InterfacesPriority { get; private set; }

        public ReactiveProperty<bool> IsEnabledPriority { get; private set; }

        public ReadOnlyReactiveCollection<NetworkInterfaceType> InterfaceTypeList { get; private set; }

        private ReactiveProperty<bool> _hasError = null;

        public ReactiveProperty<bool> HasError
        {
            get
            {
                // Created on first read and cached. It is true while any listed field's latest
                // error flag is true, so a bad IPAddressEth alone makes it true even when every
                // other field is valid.
                return this._hasError ?? (this._hasError = new List<IObservable<bool>>()
                    {
                        IPAddressEth.ObserveHasErrors
                        , NetmaskEth.ObserveHasErrors
                        , DefaultGatewayEth.ObserveHasErrors

                        , SSID.ObserveHasErrors
                        , PSK.ObserveHasErrors
                        , IPAddressWlan.ObserveHasErrors
                        , NetmaskWlan.ObserveHasErrors
                        , DefaultGatewayWlan.ObserveHasErrors

                        , APN.ObserveHasErrors
                        , User.ObserveHasErrors
                        , Password.ObserveHasErrors
                    }
                    .CombineLatest(x => x.Any(y => y))
                    .ToReactiveProperty());
            }
        }

        public ReactiveCommand SwitchInterfacesPriorityEthCommand { get; private set; }

        public ReactiveCommand SwitchInterfacesPriorityWlanCommand { get; private set; }

        public ReactiveCommand SwitchInterfacesPriorityLTECommand { get; private set; }

        public ReactiveCommand UpInterfacePriorityCommand { get; private set; }

        public ReactiveCommand DownInterfacePriorityCommand { get; private set; }

        private NetworkModel _model = null;

        public NetworkViewModel(NetworkModel model)
        {
            _model = model;

            // システム設定
            CanEdited = Context.Instance.ObserveProperty(x => x.CanEdited).ToReactiveProperty();
            // CanEdited and DeviceType only follow Context.Instance; changes made on them are not
            // sent back.
            DeviceType = Context.Instance.ObserveProperty(x => x.DeviceType).ToReactiveProperty();
            // ethインターフェース
            IsEnabledEth = model.EthInterface.ToReactivePropertyAsSynchronized(m => m.IsEnabled);
            // IsFixedIPEth mirrors the model's IsManualMethod flag. It and IsEnabledEth are
            // created before the validators below because those validators read their Value.
            IsFixedIPEth = model.EthInterface.ToReactivePropertyAsSynchronized(m => m.IsManualMethod);
            // Like the other checked fields, an invalid address is kept from the model.
            IPAddressEth = model.EthInterface.ToReactivePropertyAsSynchronized(m => m.IPAddress, ignoreValidationErrorValue: true).SetValidateNotifyError(x =>
            {
                // A disabled interface, or one not set to a fixed IP, skips the check by returning
                // null. For example, with IsFixedIPEth false an empty IPAddressEth reports no
                // error.
                if (IsEnabledEth.Value == false || IsFixedIPEth.Value == false)
                {
                    return null;
                }
                return Validation.IPAddrValidation(x);
            });
            // The model holds the netmask as a number. It is shown through ToString and parsed
            // with uint.Parse on the way back, and SubNetMaskValidation checks the text.
            NetmaskEth = model.EthInterface.ToReactivePropertyAsSynchronized(m => m.Netmask, x => x.ToString(), x => uint.Parse(x), ignoreValidationErrorValue: true).SetValidateNotifyError(x =>
            {
                if (IsEnabledEth.Value == false || IsFixedIPEth.Value == false)
                {
                    return null;
                }
                return Validation.SubNetMaskValidation(x);
            });
            DefaultGatewayEth = model.EthInterface.ToReactivePropertyAsSynchronized(m => m.DefaultGateway, ignoreValidationErrorValue: true).SetValidateNotifyError(x =>
            {
                if (IsEnabledEth.Value == false || IsFixedIPEth.Value == false)
                {
                    return null;
                }
                return Validation.IPAddrValidation(x);
            });
            // A validator runs only when its own value changes, so toggling the enabled or
            // fixed-IP flag would otherwise leave stale errors; these subscriptions re-check the
            // three eth fields. ReactiveProperty replays its current value on subscribe, so the
            // fields must already exist at this point.
            IsEnabledEth.Subscribe(_ =>
            {
                EthPropertyForceValidation();
            });
            IsFixedIPEth.Subscribe(_ =>
            {
                EthPropertyForceValidation();
            });
            // wlanインターフェース
            IsEnabledWlan = model.WlanInterface.ToReactivePropertyAsSynchronized(m => m.IsEnabled);
            // SSID is required only while wlan is enabled, and it does not depend on
            // IsFixedIPWlan.
            SSID = model.WlanInterface.ToReactivePropertyAsSynchronized(m => m.SSID, ignoreValidationErrorValue: true).SetValidateNotifyError(x =>
            {
                if (IsEnabledWlan.Value == false)
                {
                    return null;
                }
                return Validation.StringNotEmptyValidation(x);
            });
            // PSK syncs with the Password of the WlanInterface.PSK object read here. IsEncrypted
            // instead follows the IsEncrypted flag through the WlanInterface.PSK path.
            PSK = model.WlanInterface.PSK.ToReactivePropertyAsSynchronized(m => m.Password);
            IsEncrypted = model.WlanInterface.ToReactivePropertyAsSynchronized(m => m.PSK.IsEncrypted);
            IsFixedIPWlan = model.WlanInterface.ToReactivePropertyAsSynchronized(m => m.IsManualMethod);
            // The wlan address fields use the same enabled-and-fixed-IP gate as eth.
            IPAddressWlan = model.WlanInterface.ToReactivePropertyAsSynchronized(m => m.IPAddress, ignoreValidationErrorValue: true).SetValidateNotifyError(x =>
            {
                if (IsEnabledWlan.Value == false || IsFixedIPWlan.Value == false)
                {
                    return null;
                }
                return Validation.IPAddrValidation(x);
            });
            NetmaskWlan = model.WlanInterface.ToReactivePropertyAsSynchronized(m => m.Netmask, x => x.ToString(), x => uint.Parse(x), ignoreValidationErrorValue: true).SetValidateNotifyError(x =>
            {
                if (IsEnabledWlan.Value == false || IsFixedIPWlan.Value == false)
                {
                    return null;
                }
                return Validation.SubNetMaskValidation(x);
            });
            DefaultGatewayWlan = model.WlanInterface.ToReactivePropertyAsSynchronized(m => m.DefaultGateway, ignoreValidationErrorValue: true).SetValidateNotifyError(x =>
            {
                if (IsEnabledWlan.Value == false || IsFixedIPWlan.Value == false)
                {
                    return null;
                }
                return Validation.IPAddrValidation(x);
            });
            // This is the same re-check as for eth, here covering SSID, PSK and the three wlan
            // address fields.
            IsEnabledWlan.Subscribe(_ =>
            {
                WlanPropertyForceValidation();
            });
            IsFixedIPWlan.Subscribe(_ =>
            {
                WlanPropertyForceValidation();
            });
            // LTE
            IsEnableLTE = model.LTEInterface.ToReactivePropertyAsSynchronized(m => m.IsEnabled);
            // APN, User and Password must each be non-empty only while LTE is enabled. Disabling
            // LTE clears their errors through the subscription below.
            APN = model.LTEInterface.ToReactivePropertyAsSynchronized(m => m.APN, ignoreValidationErrorValue: true).SetValidateNotifyError(x =>
            {
                if (IsEnableLTE.Value == false)
                {
                    return null;
                }
                return Validation.StringNotEmptyValidation(x);
            });
            User = model.LTEInterface.ToReactivePropertyAsSynchronized(m => m.Username, ignoreValidationErrorValue: true).SetValidateNotifyError(x =>
            {
                if (IsEnableLTE.Value == false)
                {
                    return null;
                }
                return Validation.StringNotEmptyValidation(x);
            });
            Password = model.LTEInterface.ToReactivePropertyAsSynchronized(m => m.Password, ignoreValidationErrorValue: true).SetValidateNotifyError(x =>
            {
                if (IsEnableLTE.Value == false)
                {
                    return null;
                }
                return Validation.StringNotEmptyValidation(x);
            });
            IsEnableLTE.Subscribe(_ =>
            {
                LTEPropertyForceValidation();
            });
            // 優先順位
            InterfacesPriority = model.InterfacesPriority.ToReadOnlyReactiveCollection(x => new InterfaceViewModel(x));
            // InterfacesPriority above wraps each model entry in an InterfaceViewModel and follows
            // changes to the model collection. Priority is editable only when at least two
            // interfaces are enabled. For example, eth on, wlan off and LTE on gives a count of 2
            // and true, while eth alone gives 1 and false.
            IsEnabledPriority = IsEnabledEth.CombineLatest(IsEnabledWlan, IsEnableLTE, (eth, wlan, lte) => new List<bool>() { eth, wlan, lte }.Where(x => x).Count() >= 2).ToReactiveProperty();
            // This is an identity projection of what DataFactory.BuildInterfaceTypes returns.
            InterfaceTypeList = DataFactory.BuildInterfaceTypes().ToReadOnlyReactiveCollection(x => x);
            // コマンド
            SwitchInterfacesPriorityEthCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                // Every command wraps its model call the same way. Any exception is passed to
                // DialogHelper.Instance.ErrorHandler together with this view model and is not
                // rethrown.
                try
                {
                    _model.SwitchInterfacesPriorityEth();
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this , ex);
                }
            });
            SwitchInterfacesPriorityWlanCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    _model.SwitchInterfacesPriorityWlan();
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this , ex);
                }
            });
            SwitchInterfacesPriorityLTECommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    _model.SwitchInterfacesPriorityLTE();
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this , ex);
                }
            });
            // UpInterface and DownInterface are called with no argument, so which entry moves is
            // decided inside NetworkModel.
            UpInterfacePriorityCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    _model.UpInterface();
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this , ex);
                }
            });
            DownInterfacePriorityCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                try
                {
                    _model.DownInterface();
                }
                catch (Exception ex)
                {
                    DialogHelper.Instance.ErrorHandler(this , ex);
                }
            });
        }

        /// <summary>
        /// Re-runs the eth validators against their current values. Each validator reads
        /// IsEnabledEth and IsFixedIPEth at that moment, so errors appear or clear to match the
        /// flags.
        /// </summary>
        private void EthPropertyForceValidation()
        {
            IPAddressEth.ForceValidate();
            NetmaskEth.ForceValidate();
            DefaultGatewayEth.ForceValidate();
        }

        /// <summary>
        /// This is the wlan counterpart, called from both the IsEnabledWlan and IsFixedIPWlan
        /// subscriptions.
        /// </summary>
        private void WlanPropertyForceValidation()
        {
            SSID.ForceValidate();
            PSK.ForceValidate();
            IPAddressWlan.ForceValidate();
            NetmaskWlan.ForceValidate();
            DefaultGatewayWlan.ForceValidate();
        }

        /// <summary>
        /// Called when IsEnableLTE changes, so the three credential fields are re-checked against
        /// the new flag.
        /// </summary>
        private void LTEPropertyForceValidation()
        {
            APN.ForceValidate();
            User.ForceValidate();
            Password.ForceValidate();
        }
    }
}
