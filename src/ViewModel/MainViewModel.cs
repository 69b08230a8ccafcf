/*
 * Binds the main window to MainModel and to the shared Context singleton. The constructor turns
 * model and Context properties into reactive properties, wraps each window action in a
 * ReactiveCommand that logs, calls one model or Context method and routes any exception to
 * DialogHelper's error handler, and then gives the model delegates for message boxes and dialogs
 * so model code can reach the UI without knowing the View. Read-only values flow one way from the
 * model; drive, erase flag, tab index and system mode are two-way. DialogHelper is created before
 * anything that uses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Microsoft.Toolkit.Mvvm.DependencyInjection;
using Microsoft.WindowsAPICodePack.Dialogs;
using MvvmDialogs;
using ConfigEditor.Model;
using ConfigEditor.View;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace ConfigEditor.ViewModel
{
    /// <summary>メイン画面</summary>
    internal class MainViewModel : ObservableObject
    {
        #region Members

        #region Property

        /// <summary>
        /// UIを閉じるトリガー
        /// trueにするとUI(View)が閉じる
        /// </summary>
        public ReactiveProperty<bool> CloseTrigger { get; private set; }

        /// <summary>
        /// 取得されたドライブ名(リムーバブルメディア)
        /// </summary>
        public ReactiveProperty<List<string>> Drives { get; private set; }

        /// <summary>
        /// 選択されたドライブ名
        /// </summary>
        public ReactiveProperty<string> SelectedDrive { get; private set; }

        /// <summary>
        /// 接続されたデバイスのタイプ
        /// </summary>
        public ReactiveProperty<DeviceType> DeviceType { get; private set; }

        /// <summary>
        /// 接続されたデバイスのバージョン
        /// </summary>
        public ReactiveProperty<string> DeviceVersion { get; private set; }

        /// <summary>
        /// GatewayのID
        /// </summary>
        public ReactiveProperty<string> GatewayID { get; private set; }

        /// <summary>
        /// 編集ボタンを使用できるかどうか
        /// </summary>
        public ReactiveProperty<bool> CanEdited { get; private set; }

        /// <summary>
        /// システムモードかどうか
        /// </summary>
        public ReactiveProperty<bool> IsSystemMode { get; private set; }

        /// <summary>
        /// EEPROMを書き込み時に消去するかどうか
        /// </summary>
        public ReactiveProperty<bool> IsSetEraseEeprom { get; private set; }

        /// <summary>
        /// Network画面とバインドするプロパティ
        /// </summary>
        public ReactiveProperty<NetworkViewModel> Network { get; private set; }

        /// <summary>
        /// Mainタブの選択ページ
        /// </summary>
        /// <value>0 REMOTEに関して, 1 chrony サーバ,2 ホスト名,3 ゲートウェイ,4 モジュールの設定,5 PCvisor4 for Remoteの設定</value>
        public ReactiveProperty<int> SelectedIndexTab { get; private set; }

        /// <summary>
        /// chrony画面とバインドするプロパティ
        /// </summary>
        public ReactiveProperty<ChronyViewModel> Chrony { get; private set; }

        /// <summary>
        /// hostname画面とバインドするプロパティ
        /// </summary>
        public ReactiveProperty<HostNameViewModel> HostName { get; private set; }

        /// <summary>
        /// gateway画面とバインドするプロパティ
        /// </summary>
        public ReactiveProperty<GatewayViewModel> Gateway { get; private set; }

        /// <summary>
        /// PconV画面とバインドするプロパティ
        /// </summary>
        public ReactiveProperty<PconvViewModel> Pconv { get; private set; }

        /// <summary>
        /// modules画面とバインドするプロパティ
        /// </summary>
        public ReactiveProperty<ModulesViewModel> Modules { get; private set; }

        /// <summary>
        /// Pconv for Remote中の入力エラーの状態
        /// </summary>
        public ReactiveProperty<bool> HasError => Observable.CombineLatest(
                Network.Value.HasError,
                Chrony.Value.HasError,
                HostName.Value.HasError,
                Gateway.Value.HasError,
                Pconv.Value.HasError
            ).Select(x => x.Any(y => y)).ToReactiveProperty();

        #endregion

        #region Command

        /// <summary>
        /// ドライブを再取得するコマンド
        /// </summary>
        public ReactiveCommand GetDrivesCommnad { get; private set; }

        /// <summary>システムモードを切り替えるコマンド</summary>
        public ReactiveCommand SwitchSystemModeCommand { get; private set; }

        /// <summary>デバイスからREMOTEの再設定情報を読み出すコマンド</summary>
        public ReactiveCommand ReadConfigCommand { get; private set; }

        /// <summary>
        /// デバイスに入力されたREMOTEの再設定情報を書き込むコマンド
        /// </summary>
        public ReactiveCommand WriteConfigCommand { get; private set; }

        /// <summary>REMOTEの初期化(再設定情報をデフォルトにする)コマンド</summary>
        public ReactiveCommand RestoreCommand { get; private set; }

        /// <summary>終了コマンド</summary>
        public ReactiveCommand ExitCommand { get; private set; }

        /// <summary>詳細設定ダイアログを開くコマンド</summary>
        public ReactiveCommand SettingCommand { get; private set; }

        /// <summary>バージョン情報ダイアログを開くコマンド</summary>
        public ReactiveCommand AboutCommand { get; private set; }

        /// <summary>メイン画面が表示されたら呼び出されるコマンド(起動商の初期処理に使われる)</summary>
        public ReactiveCommand LoadedCommand { get; private set; }

        /// <summary>
        /// メイン画面が閉じられるときに呼び出されるコマンド
        /// </summary>
        public ReactiveCommand ClosingCommand { get; private set; }

        #endregion Command

        #region Variable

        /// <summary>メインModel</summary>
        MainModel _model = new MainModel();

        /// <summary>Dialogサービス</summary>
        readonly IDialogService _dialogService;

        #endregion Variable
        #endregion

        #region Constructor

        /// <summary>
        /// ViewModelの初期化。とmodelと各propertyとの紐づけ
        /// </summary>
        public MainViewModel()
        {
            // Logged first on every construction, so each session's log begins with the version
            // and the data folder in use.
            AppLog.Info($"[AppVer] {AppConst.Version}");
            AppLog.Info($"[AppDataPath] {AppPath.CommonAppDataPath}");

            // サービスプロバイダーからサービスを生成
            _dialogService = Ioc.Default.GetService<IDialogService>();
            // DialogHelper.Instance is used by every command and callback below, so it has to be
            // created before them.
            DialogHelper.Create(_dialogService);

            // モデル側のメッセージボックスを表示するActionを定義
            var syncContext = SynchronizationContext.Current;

            // Starts false; ExitCommand sets it to true.
            CloseTrigger = new ReactiveProperty<bool>();
            // ObserveProperty with true pushes the model's current value at once and then each
            // change; these one-way properties only reflect their source.
            Drives = _model.ObserveProperty(x => x.Drives, true).ToReactiveProperty();
            // Two-way: UI edits are written back to MainModel.SelectedDrive and model changes
            // update the UI; with ignoreValidationErrorValue false, values are written back even
            // when they fail validation.
            SelectedDrive = _model.ToReactivePropertyAsSynchronized(m => m.SelectedDrive, ignoreValidationErrorValue: false);
            // CanEdited, DeviceType and IsSystemMode come from the Context singleton rather than
            // MainModel, so any code that changes Context.Instance updates this window.
            CanEdited = Context.Instance.ObserveProperty(x => x.CanEdited, true).ToReactiveProperty();
            DeviceType = Context.Instance.ObserveProperty(x => x.DeviceType, true).ToReactiveProperty();
            DeviceVersion = _model.ObserveProperty(x => x.DeviceVersion, true).ToReactiveProperty();
            GatewayID = _model.ObserveProperty(x => x.GatewayID, true).ToReactiveProperty();
            IsSystemMode = Context.Instance.ToReactivePropertyAsSynchronized(m => m.IsSystemMode, ignoreValidationErrorValue: false);
            IsSetEraseEeprom = _model.ToReactivePropertyAsSynchronized(m => m.IsSetEraseEeprom, ignoreValidationErrorValue: false);
            // Each time the model assigns a new Network object, a new NetworkViewModel is wrapped
            // around it; the other tab view models below follow the same pattern, so an earlier
            // view model is no longer reachable through its property once the model replaces its
            // object.
            Network = _model.ObserveProperty(x => x.Network, true).Select(x => new NetworkViewModel(x)).ToReactiveProperty();
            // Two-way like SelectedDrive, so the model can switch tabs and the tab the user picks
            // is stored on the model.
            SelectedIndexTab = _model.ToReactivePropertyAsSynchronized(m => m.SelectedIndexTab, ignoreValidationErrorValue: false);
            Chrony = _model.ObserveProperty(x => x.Chrony, true).Select(x => new ChronyViewModel(x)).ToReactiveProperty();
            HostName = _model.ObserveProperty(x => x.HostName, true).Select(x => new HostNameViewModel(x)).ToReactiveProperty();
            Gateway = _model.ObserveProperty(x => x.Gateway, true).Select(x => new GatewayViewModel(x)).ToReactiveProperty();
            Pconv = _model.ObserveProperty(x => x.Pconv, true).Select(x => new PconvViewModel(x)).ToReactiveProperty();
            Modules = _model.ObserveProperty(x => x.Modules, true).Select(x => new ModulesViewModel(x)).ToReactiveProperty();

            // Every command has the same shape: log the command name, call one model or Context
            // method, and show any exception through DialogHelper's error handler so that no
            // exception leaves the command.
            GetDrivesCommnad = new ReactiveCommand()
                .WithSubscribe(() =>
                {
                    try
                    {
                        AppLog.Info("[Main] GetDrivesCommand");
                        _model.GetDrives();
                    }
                    catch (Exception ex)
                    {
                        DialogHelper.Instance.ErrorHandler(this, ex);
                    }
                });

            SwitchSystemModeCommand = new ReactiveCommand()
                .WithSubscribe(() =>
                {
                    try
                    {
                        AppLog.Info("[Main] SwitchSystemModeCommand");
                        // IsSystemMode is bound two-way to Context, so a mode change made by
                        // SwitchSystemMode reaches the UI through that binding.
                        Context.Instance.SwitchSystemMode();
                    }
                    catch (Exception ex)
                    {
                        DialogHelper.Instance.ErrorHandler(this, ex);
                    }
                });

            ReadConfigCommand = new ReactiveCommand()
                .WithSubscribe(() =>
                {
                    try
                    {
                        AppLog.Info("[Main] ReadConfigCommand");
                        // If reading makes the model replace its Network, Chrony, HostName,
                        // Gateway, Pconv or Modules objects, the tab view models are rebuilt
                        // through the subscriptions above.
                        _model.ReadDeviceConfig();
                    }
                    catch (Exception ex)
                    {
                        DialogHelper.Instance.ErrorHandler(this, ex);
                    }
                });

            WriteConfigCommand = new ReactiveCommand()
                .WithSubscribe(() =>
                {
                    try
                    {
                        AppLog.Info("[Main] WriteConfigCommand");
                        // HasError builds a fresh CombineLatest subscription on each read,
                        // combining the current tab view models, and it is disposed after the
                        // check; the write is refused if any of Network, Chrony, HostName, Gateway
                        // or Pconv reports an error. Modules is not part of this check.
                        using var hasError = HasError;
                        // Throwing sends the refusal through the same catch and error dialog as a
                        // failed write, and WriteDeviceConfig is not reached.
                        if (hasError.Value)
                        {
                            throw new ApplicationException($"赤背景タブのいずれかの入力値に誤りがあります。{Environment.NewLine}赤枠の入力欄を修正してください。");
                        }
                        _model.WriteDeviceConfig();
                    }
                    catch (Exception ex)
                    {
                        DialogHelper.Instance.ErrorHandler(this, ex);
                    }
                });

            RestoreCommand = new ReactiveCommand()
                .WithSubscribe(() =>
                {
                    try
                    {
                        AppLog.Info("[Main] RestoreCommand");
                        _model.Restore();
                    }
                    catch (Exception ex)
                    {
                        DialogHelper.Instance.ErrorHandler(this, ex);
                    }
                });

            ExitCommand = new ReactiveCommand()
                .WithSubscribe(() =>
                {
                    try
                    {
                        AppLog.Info("[Main] ExitCommand");
                        // Only signals the View; the model's Exit is called from ClosingCommand,
                        // not here.
                        CloseTrigger.Value = true;
                    }
                    catch (Exception ex)
                    {
                        DialogHelper.Instance.ErrorHandler(this, ex);
                    }
                });

            SettingCommand = new ReactiveCommand()
                .WithSubscribe(() =>
                {
                    try
                    {
                        AppLog.Info("[Main] SettingCommand");
                        _model.Setting();
                    }
                    catch (Exception ex)
                    {
                        DialogHelper.Instance.ErrorHandler(this, ex);
                    }
                });

            AboutCommand = new ReactiveCommand()
                .WithSubscribe(() =>
                {
                    try
                    {
                        AppLog.Info("[Main] AboutCommand");
                        _model.ShowVersion();
                    }
                    catch (Exception ex)
                    {
                        DialogHelper.Instance.ErrorHandler(this, ex);
                    }
                });

            LoadedCommand = new ReactiveCommand()
                .WithSubscribe(() =>
                {
                    try
                    {
                        AppLog.Info("[Main] LoadedCommand");
                        // Commands can only be executed after the constructor returns, so the
                        // dialog delegates assigned below are already set when Setup runs.
                        _model.Setup();
                    }
                    catch (Exception ex)
                    {
                        DialogHelper.Instance.ErrorHandler(this, ex);
                    }
                });

            ClosingCommand = new ReactiveCommand()
                .WithSubscribe(() =>
                {
                    try
                    {
                        AppLog.Info("[Main] ClosingCommand");
                        _model.Exit();
                    }
                    catch (Exception ex)
                    {
                        DialogHelper.Instance.ErrorHandler(this, ex);
                    }
                });

            // syncContext was captured on the constructing thread; Post queues the box on that
            // context and returns at once, so the model can report from a background thread
            // without waiting for the user to close the box.
            _model.ShowSimpleMessageBox = message =>
            {
                syncContext.Post(__ =>
                {
                    DialogHelper.Instance.ShowSimpleMessageBox(this, message);
                }, null);
            };

            // Unlike the posted boxes, the confirm box runs synchronously on the calling thread
            // because the model needs the answer; OK maps to true and any other result to false.
            _model.ShowConfirmMessageBox = message =>
            {
                return DialogHelper.Instance.ShowConfirmMessageBox(this, message) == MessageBoxResult.OK;
            };

            // Error and warning boxes are posted the same way as the simple box, so the model gets
            // no result back from them.
            _model.ShowErrorMessageBox = message =>
            {
                syncContext.Post(__ =>
                {
                    DialogHelper.Instance.ShowErrorMessageBox(this, message);
                }, null);
            };

            _model.ShowWarningMessageBox = message =>
            {
                syncContext.Post(__ =>
                {
                    DialogHelper.Instance.ShowWarningMessageBox(this, message);
                }, null);
            };

            // Returns DialogHelper's result directly and, like the confirm box, is not posted
            // through syncContext.
            _model.ShowFolderBrowserDialog = (desc, path) =>
            {
                return DialogHelper.Instance.ShowFolderBrowserDialog(this, desc, path);
            };

            _model.ShowProgressDialog = progress =>
            {
                // Each call wraps the model's ProgressModel in a new ProgressViewModel and shows
                // it as a modal ProgressDialog owned by this view model.
                ShowProgressDialog(progress, vm => DialogHelper.Instance.DialogService.ShowDialog<ProgressDialog>(this, vm));
            };

            _model.ShowSettingDialog = () =>
            {
                // A fresh SettingModel is created for every opening, so nothing is carried over in
                // memory from an earlier opening of the dialog.
                ShowSettingDialog(new SettingModel(), vm => DialogHelper.Instance.DialogService.ShowDialog<SettingDialog>(this, vm));
            };

            // Stored on the shared Context, so Context can ask for a password through this
            // window's dialog service; the answer is true only when the dialog result is true.
            Context.Instance.ShowPasswordDialog = () =>
            {
                return ShowPasswordDialog(vm => DialogHelper.Instance.DialogService.ShowDialog<PasswordDialog>(this, vm));
            };
        }

        #endregion Constructor

        #region Private Method

        /// <summary>
        /// 進捗状況ダイアログを表示する
        /// </summary>
        /// <param name="model">進捗状況モデル</param>
        /// <param name="showDialog">進捗状況ダイアログを表示する処理</param>
        /// <returns>Yesならtrue、Noならfalseを返す</returns>
        private bool ShowProgressDialog(ProgressModel model, Func<ProgressViewModel, bool?> showDialog)
        {
            var vm = new ProgressViewModel(model);
            // ShowDialog returns bool?; comparing with true maps both false and null (closed
            // without a result) to false.
            return showDialog(vm) == true;
        }

        /// <summary>
        /// 詳細設定ダイアログを表示する
        /// </summary>
        /// <param name="model">詳細設定Model</param>
        /// <param name="showDialog">詳細設定ダイアログを表示する処理</param>
        /// <returns>Yesならtrue、Noならfalseを返す</returns>
        private bool ShowSettingDialog(SettingModel model, Func<SettingViewModel, bool?> showDialog)
        {
            var vm = new SettingViewModel(model);
            return showDialog(vm) == true;
        }

        /// <summary>
        /// パスワードダイアログを表示する
        /// </summary>
        /// <param name="showDialog">パスワードダイアログを表示する処理</param>
        /// <returns>Yesならtrue、Noならfalseを返す</returns>
        private bool ShowPasswordDialog(Func<PasswordViewModel, bool?> showDialog)
        {
            // A new PasswordViewModel is made per call, so no entered text is kept between
            // prompts.
            var vm = new PasswordViewModel();
            return showDialog(vm) == true;
        }

        #endregion
    }
}
