/*
 * Central model of the editor window. It lists drives, loads the app settings, and reads, writes
 * or restores a device's config folder into section models (Network, Chrony, HostName, Gateway,
 * Pconv, Modules) chosen by device type. Dialogs arrive as delegates set by the view and are
 * called through the On... wrappers, which do nothing when a delegate is unset. Device reads and
 * writes run inside a ProgressModel whose Do passes a callback to DoTasks, which runs it on a pool
 * thread; Restore runs on the caller's thread instead. Shared state sits in Context.Instance
 * (CanEdited, DeviceType, TimeSync) and AppConfManager.Instance. Setup loads the app settings and
 * creates the backup folder that writes and restores use.
 */
using ConfigEditor.ViewModel;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using MvvmDialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ConfigEditor.Model
{
    public class MainModel : ObservableObject
    {
        private const string CONFIG_DIR = "config";
        /// <summary>
        /// Marker file name. WriteConfig creates this empty file in the config folder when
        /// IsSetEraseEeprom is set on a gateway type, and deletes it otherwise.
        /// </summary>
        private const string ERASE_EEPROM = "erase_eeprom";
        /// <summary>
        /// Marker file name with inverted meaning. ReadConfig sets TimeSync to true when the file
        /// is absent. WriteConfig deletes the file when TimeSync is true and creates it when
        /// TimeSync is false.
        /// </summary>
        private const string PCONV_NTP_CHECK_OFF = "pconv_ntp_check_off";

        /// <summary>
        /// Dialog hooks assigned by the view. When a hook is null, the matching On... wrapper skips
        /// it, and a missing confirm hook counts as a refusal.
        /// </summary>
        public Action<string> ShowSimpleMessageBox { get; set; }
        public Func<string, bool> ShowConfirmMessageBox { get; set; }
        public Action<string> ShowWarningMessageBox { get; set; }
        public Action<string> ShowErrorMessageBox { get; set; }
        /// <summary>
        /// Called with a description and a start folder. Restore treats an empty returned string as
        /// cancellation.
        /// </summary>
        public Func<string, string, string> ShowFolderBrowserDialog { get; set; }
        /// <summary>
        /// Receives a ProgressModel whose Do callback performs the device read or write. Without
        /// this hook, those operations never run.
        /// </summary>
        public Action<ProgressModel> ShowProgressDialog { get; set; }

        public Action ShowSettingDialog { get; set; }

        private EditMQTTBrokerModel _mQTTBrokerModel = new EditMQTTBrokerModel();
        private EditHTTPEndpointModel _hTTPEndpointModel = new EditHTTPEndpointModel();
        private EditSyslogServerModel _syslogServerModel = new EditSyslogServerModel();
        private EditSensorModel _sensorModel = new EditSensorModel();
        private EditSensorGatewayModel _sensorGatewayModel = new EditSensorGatewayModel();

        /// <summary>
        /// ドライブのリスト
        /// </summary>
        private List<string> _drives = new List<string>();
        /// <summary>
        /// The setter selects the first drive before storing the list, so SelectedDrive is notified
        /// before Drives. An empty list leaves SelectedDrive null, and a null list throws from
        /// FirstOrDefault.
        /// </summary>
        public List<string> Drives
        {
            get => _drives;
            set {
                SelectedDrive = value.FirstOrDefault();
                SetProperty(ref _drives, value);
            }
        }

        private string _selectedDrive;
        public string SelectedDrive {
            get => _selectedDrive;
            set => SetProperty(ref _selectedDrive, value);
        }

        /// <summary>
        /// Read by WriteDeviceConfig, which adds a note to the confirmation for non-Pconv devices.
        /// WriteConfig then uses it, for gateway types only, to decide whether to create or delete
        /// the erase marker.
        /// </summary>
        private bool _isSetEraseEeprom;
        public bool IsSetEraseEeprom
        {
            get => _isSetEraseEeprom;
            set => SetProperty(ref _isSetEraseEeprom, value);
        }

        private string _deviceVersion = "";
        public string DeviceVersion
        {
            get => _deviceVersion;
            set => SetProperty(ref _deviceVersion, value);
        }


        /// <summary>
        /// Cleared before each device read. A read then sets it to the fetched ID or to a failure
        /// text, and every non-GatewayV2 device gets the failure text because no ID is fetched for
        /// them.
        /// </summary>
        private string _gatewayID = "";
        public string GatewayID
        {
            get => _gatewayID;
            set => SetProperty(ref _gatewayID, value);
        }

        /// <summary>
        /// NW設定
        /// </summary>
        private NetworkModel _network = new NetworkModel();
        public NetworkModel Network
        {
            get => _network;
            set => SetProperty(ref _network, value);
        }

        /// <summary>
        /// Reset to 0 by ReadConfig after each completed load.
        /// </summary>
        private int selectedIndexTab;
        public int SelectedIndexTab
        {
            get => selectedIndexTab;
            set => SetProperty(ref selectedIndexTab, value);
        }

        /// <summary>
        /// Chrony設定
        /// </summary>
        private ChronyModel _chrony = new ChronyModel();
        public ChronyModel Chrony {
            get => _chrony;
            set => SetProperty(ref _chrony, value);
        }

        /// <summary>
        /// ホスト名(ゲートウェイ名)設定
        /// </summary>
        private HostNameModel _hostName = new HostNameModel();
        public HostNameModel HostName
        {
            get => _hostName;
            set => SetProperty(ref _hostName, value);
        }

        /// <summary>
        /// ゲートウェイ設定
        /// </summary>
        private GatewayModel _gateway = new GatewayModel();
        public GatewayModel Gateway
        {
            get => _gateway;
            set => SetProperty(ref _gateway, value);
        }

        /// <summary>
        /// プロトコル設定
        /// </summary>
        private PconvModel _pconv = new PconvModel();
        public PconvModel Pconv { 
            get => _pconv;
            set => SetProperty(ref _pconv, value);
        }

        /// <summary>
        /// モジュール設定
        /// </summary>
        private ModulesModel _modules = new ModulesModel();
        public ModulesModel Modules {
            get => _modules;
            set => SetProperty(ref _modules, value);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainModel()
        {
            // Listing drives here gives SelectedDrive the first drive from construction on.
            GetDrives();
        }

        /// <summary>
        /// 初期表示処理
        /// </summary>
        public void Setup()
        {
            LoadSetting();
        }

        public void Exit()
        {
            try
            {
                // Save errors are logged and swallowed, so exiting never fails on them.
                AppConfManager.Instance.Save();
            }
            catch (Exception ex)
            {
                AppLog.Error(ex);
            }
        }

        public void Setting()
        {
            OnShowSettingDialog();
        }

        /// <summary>
        /// バージョン情報表示
        /// </summary>
        public void ShowVersion()
        {
            OnShowSimpleMessageBox($"{AppConst.DisplayAppName}\nVersion: {AppConst.Version}");
        }

        /// <summary>
        /// When Validate fails, the current in-memory settings are saved before Load reads them
        /// back. Any exception there is only logged, and the method continues with whatever Conf
        /// then holds, so the backup folder and the password check still run.
        /// </summary>
        internal void LoadSetting()
        {
            try
            {
                // アプリ設定ファイル初期化
                if (!AppConfManager.Instance.Validate())
                {
                    AppLog.Info("アプリ設定ファイル初期化");
                    AppConfManager.Instance.Save();
                }

                AppConfManager.Instance.Load();
            }
            catch (Exception ex)
            {
                AppLog.Error(ex);
            }

            var conf = AppConfManager.Instance.Conf;

            //バックアップフォルダ作成
            BackupManager.MakeBackupsDir(conf.ConfigBackupDir);

            //パスワードが不要なら認証済みにする
            if (!conf.RequirePasswd)
            {
                // Only grants authentication; when a password is required the flag is left
                // unchanged.
                Context.Instance.IsAuthenticated = true;
            }
        }

        /// <summary>
        /// ドライブ情報取得
        /// </summary>
        public void GetDrives()
        {
            // Drive roots keep their separator, like "C:\", so Path.Combine yields "C:\config".
            Drives = Directory.GetLogicalDrives().ToList();
        }
        
        public void ReadDeviceConfig()
        {
            // Returns early when the user declines to discard the data already loaded.
            if (!DisplayDeleteInputInfoConfirmMessageBox()) { return; }

            // State is cleared before the work starts, so a failed or cancelled read leaves
            // editing disabled and no device type set.
            Context.Instance.CanEdited = false;
            Context.Instance.DeviceType = new DeviceType();
            DeviceVersion = "";
            GatewayID = "";

            // The callback runs on a pool thread through DoTasks, and the exceptions it throws
            // propagate out of the Do task.
            OnShowProgressDialog(
                new ProgressModel()
                {
                    Do = async cts => await DoTasks(
                        cts,
                        () =>
                        {
                            DeviceTypes deviceType;
                            string version;
                            string gatewayID = "";

                            // Any failure while querying the device is rewrapped with the 機器情報取得
                            // prefix through GetErrorMessageFormat. Only GatewayV2 devices are
                            // asked for a gateway ID.
                            try
                            {
                                (deviceType, version) = DeviceInfoReader.GetDeviceTypesAndVersion(SelectedDrive, cts);
                                // ゲートウェイIDを取得
                                if (deviceType == DeviceTypes.GatewayV2)
                                {
                                    gatewayID = DeviceInfoReader.GetGatewayID(SelectedDrive, cts);
                                }
                            }
                            catch (Exception ex)
                            {
                                throw new ApplicationException(GetErrorMessageFormat("機器情報取得", ex.Message));
                            }
                            // Checked after the device query and before the config folder is read,
                            // so a cancel here leaves the previous section models in place.
                            cts.Token.ThrowIfCancellationRequested();

                            var configDir = Path.Combine(SelectedDrive, CONFIG_DIR);
                            // Throws the given text if the drive has no config folder; otherwise
                            // it replaces the section models.
                            ReadConfig(configDir, deviceType, "選択されたドライブにconfigフォルダが存在しません。");

                            // Device type and version are published only after ReadConfig
                            // succeeds, so Context never holds a type whose config folder was
                            // missing.
                            Context.Instance.DeviceType = new DeviceType { Value = deviceType };
                            DeviceVersion = version;
                            GatewayID = gatewayID != "" ? gatewayID : "取得失敗";
                        })
                }
            );
        }

        public void WriteDeviceConfig()
        {
            var confirmMessage = "画面の設定情報をデバイスに書き込みます。" + Environment.NewLine + "よろしいですか？";
            // The erase note is added for any loaded type except Pconv, although WriteConfig
            // itself only touches the marker for gateway types.
            if (IsSetEraseEeprom && Context.Instance.DeviceType.Value != DeviceTypes.Pconv)
            {
                // プロトコル変換機の場合はEEPROMクリアをしない（機能ごと削除）
                confirmMessage += Environment.NewLine + "※ 次回起動時にEEPROMをクリアします。";
            }
            // Declining, or having no confirm hook, aborts before any device access.
            if (!OnShowConfirmMessageBox(confirmMessage)) { return; }

            OnShowProgressDialog(
                new ProgressModel()
                {
                    Do = async cts => await DoTasks(
                        cts,
                        () =>
                        {
                            DeviceTypes deviceType;

                            // The device is queried again so its current type can be compared with
                            // the type loaded earlier.
                            try
                            {
                                // 入力以前の機器情報読み込み時と機器種別が異なる場合は復元処理を中断
                                (deviceType, _) = DeviceInfoReader.GetDeviceTypesAndVersion(SelectedDrive, cts);
                            }
                            catch (Exception ex)
                            {
                                throw new ApplicationException(GetErrorMessageFormat("機器情報取得", ex.Message));
                            }
                            // Writing is refused when the types differ, because the section models
                            // match the earlier type. For example, Gateway settings were read but
                            // a Pconv is now attached.
                            if (deviceType != Context.Instance.DeviceType.Value)
                            {
                                throw new ApplicationException("機器種別が設定読み込み時と異なります。");
                            }
                            // Last cancellation point; after it, the backup and the file writes
                            // run to the end.
                            cts.Token.ThrowIfCancellationRequested();

                            var configDir = Path.Combine(SelectedDrive, CONFIG_DIR);

                            if (!Directory.Exists(configDir)) 
                            { 
                                throw new ApplicationException("選択されたドライブにconfigフォルダが存在しません。");
                            }

                            //バックアップ作成
                            BackupManager.Backup(configDir, AppConfManager.Instance.Conf.ConfigBackupDir, deviceType);

                            // A backup of the config folder has been taken just above, before any
                            // file changes. Failed file names are collected rather than thrown one
                            // by one. For example, failures "a" and "b" yield the formatted prefix
                            // followed by "・ a" and "・ b" on separate lines.
                            var writeErrorConfigNames = WriteConfig(configDir, deviceType);
                            if (writeErrorConfigNames.Count() != 0)
                            {
                                throw new ApplicationException(
                                    GetErrorMessageFormat(
                                        "設定書き込み",
                                        "以下の設定ファイルの書き込みに失敗しました。" + Environment.NewLine
                                            + string.Join(Environment.NewLine, writeErrorConfigNames.Select(configName => "・ " + configName))
                                    )
                                );
                            }

                            // Shown from the background callback, and only when no section
                            // reported a write failure.
                            OnShowSimpleMessageBox("設定書き込みが完了しました。");
                        })
                });
        }

        public void Restore()
        {

            if (!DisplayDeleteInputInfoConfirmMessageBox()) { return; }

            // Cleared before the folder prompt, so cancelling the prompt still leaves the screen
            // emptied.
            Context.Instance.CanEdited = false;
            Context.Instance.DeviceType = new DeviceType();
            DeviceVersion = "";
            GatewayID = "";

            // 日付フォーマットフォルダを選択
            var folderPath = ShowFolderBrowserDialog?.Invoke(
                "日付フォーマット(yyyyMMddHHmmss)フォルダを選択してください",
                Path.Combine(AppConfManager.Instance.Conf.ConfigBackupDir, BackupManager.backupsFolder)
            );
            // An empty result ends the restore with the cleared state.
            if (folderPath == "") { return; }

            // 日付フォーマットの確認
            if (!DateTime.TryParseExact(Path.GetFileName(folderPath), "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out _))
            {
                // Restore throws directly to its caller rather than through a progress dialog. The
                // folder name must parse exactly as yyyyMMddHHmmss in the current culture.
                throw new ApplicationException("選択されたフォルダの名前が日付フォーマット(yyyyMMddHHmmss)ではありません。"); 
            }

            // 選択されたフォルダ直下にconfigというフォルダがあること
            var configDir = Path.Combine(folderPath, CONFIG_DIR);

            // 選択されたフォルダの親フォルダのフォルダ名が機器種別名 (Device.csのdisplayメソッドで返す名前) であること
            var deviceType = Device.NameToDeviceTypes(Path.GetFileName(Directory.GetParent(folderPath).FullName));
            // The parent folder's name is mapped to a device type; Unknown means the selected
            // folder does not sit inside a device-type folder.
            if (deviceType == DeviceTypes.Unknown)
            {
                throw new ApplicationException("選択されたフォルダの親フォルダの名前が機器種別名ではありません。");
            }

            // Reads the backup's config folder in the same way as a device read. DeviceVersion and
            // GatewayID stay empty because no device is queried.
            ReadConfig(configDir, deviceType, "選択されたフォルダの中にconfigフォルダが存在しません。");
            Context.Instance.DeviceType = new DeviceType { Value = deviceType };
        }


        /// <summary>
        /// Runs the callback on a pool thread and awaits it. A cancellation exception from the
        /// callback is swallowed, while any other exception is logged and rethrown to the awaiting
        /// Do.
        /// </summary>
        public async Task DoTasks(CancellationTokenSource cts, Action callback)
        {
            try
            {
                await Task.Run(() => callback());

            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message, ex);
                throw ex;
            }
            // Rethrows cancellation after the swallow above, so a cancelled run still ends as
            // cancelled, even if the callback finished normally after the request.
            cts.Token.ThrowIfCancellationRequested();
        }


        private bool DisplayDeleteInputInfoConfirmMessageBox()
        {
            // Asks only when data is loaded (CanEdited); with nothing loaded it proceeds without a
            // prompt. When data is loaded, a missing confirm hook blocks the action.
            if (Context.Instance.CanEdited && !OnShowConfirmMessageBox("画面の機器情報と入力情報は削除されます。" + Environment.NewLine + "よろしいですか？")) { return false; }
            return true;
        }

        private void ReadConfig(string configDir, DeviceTypes deviceType, string notExistConfigMessage)
        {
            // The caller supplies the message, so device reads and restores each report the
            // missing folder in their own words.
            if (!Directory.Exists(configDir))
            {
                throw new ApplicationException(notExistConfigMessage);
            }

            // Each section's ReadConfig appends the names of files it could not read to this
            // shared list instead of throwing.
            var readErrorConfigNames = new List<string>();
            Network = NetworkModel.ReadConfig(configDir, readErrorConfigNames, deviceType);
            Chrony = ChronyModel.ReadConfig(configDir, readErrorConfigNames);
            HostName = HostNameModel.ReadConfig(configDir, readErrorConfigNames);
            // Sections not read for this type keep their previous models. For example, after
            // reading a Gateway and then a Pconv, Gateway still holds the earlier device's values.
            if (deviceType == DeviceTypes.GatewayV2 || deviceType == DeviceTypes.Gateway)
            {
                Gateway = GatewayModel.ReadConfig(configDir, readErrorConfigNames, deviceType);
            }
            if (deviceType == DeviceTypes.GatewayV2 || deviceType == DeviceTypes.Pconv)
            {
                Pconv = PconvModel.ReadConfig(configDir, readErrorConfigNames);
                // The NTP check is on when the marker file is absent.
                Context.Instance.TimeSync = !File.Exists(Path.Combine(configDir, PCONV_NTP_CHECK_OFF));
            }
            if (deviceType == DeviceTypes.GatewayV2)
            {
                Modules = ModulesModel.ReadConfig(configDir, readErrorConfigNames);
            }

            // Editing is enabled even when some files failed, and the warning lists those files as
            // showing initial values.
            Context.Instance.CanEdited = true;
            SelectedIndexTab = 0;

            if (readErrorConfigNames.Count() != 0)
            {
                OnShowWarningMessageBox(
                    "以下の設定ファイルは読み込みに失敗したため、初期値を表示します。" + Environment.NewLine 
                    + string.Join(Environment.NewLine, readErrorConfigNames.Select(configName => "・ " + configName))
                );
            }
        }

        private IEnumerable<string> WriteConfig(string configDir, DeviceTypes deviceType)
        {
            // Mirrors ReadConfig's type branches, and failed section writes go into this list.
            // Exceptions from the marker-file operations below are not caught here.
            var writeErrorConfigNames = new List<string>();

            // Network's writer also receives the host name from the HostName section.
            Network.WriteConfig(configDir, writeErrorConfigNames, deviceType, HostName.HostName);
            Chrony.WriteConfig(configDir, writeErrorConfigNames);
            HostName.WriteConfig(configDir, writeErrorConfigNames);
            if (deviceType == DeviceTypes.GatewayV2 || deviceType == DeviceTypes.Gateway)
            {
                // Uses Context's device type rather than the parameter; WriteDeviceConfig has
                // already checked that the two are equal.
                Gateway.WriteConfig(configDir, writeErrorConfigNames, Context.Instance.DeviceType.Value);
            }
            if (deviceType == DeviceTypes.GatewayV2 || deviceType == DeviceTypes.Pconv)
            {
                Pconv.WriteConfig(configDir, writeErrorConfigNames);
            }
            if (deviceType == DeviceTypes.GatewayV2)
            {
                Modules.WriteConfig(configDir, writeErrorConfigNames);
            }

            //EEPROM初期化状態保存（GW本体は=0なら初期化しない設定、プロトコル変換機とはここが逆で初期化しない設定）
            if (deviceType == DeviceTypes.GatewayV2 || deviceType == DeviceTypes.Gateway)
            {
                // File.Create followed by Dispose leaves an empty or truncated marker with no open
                // handle. File.Delete does nothing when the file is absent.
                if (IsSetEraseEeprom)
                {
                    //EEPROM初期化を行う
                    File.Create(Path.Combine(configDir, ERASE_EEPROM)).Dispose();
                }
                else
                {
                    //EEPROM初期化を行わない
                    File.Delete(Path.Combine(configDir, ERASE_EEPROM));
                }
            }

            //プロトコル変換機特有
            if (deviceType == DeviceTypes.GatewayV2 || deviceType == DeviceTypes.Pconv)
            {
                // Inverse of the erase marker: here the file's presence turns the check off.
                if (Context.Instance.TimeSync)
                {
                    //NTPの時刻同期確認を行う(ping内通信で時刻同期の有無を確認しています)
                    File.Delete(Path.Combine(configDir, PCONV_NTP_CHECK_OFF));
                }
                else
                {
                    //NTPの時刻同期確認を行わない
                    File.Create(Path.Combine(configDir, PCONV_NTP_CHECK_OFF)).Dispose();
                }
            }

            return writeErrorConfigNames;
        }

        #region イベント

        private void OnShowSimpleMessageBox(string message) {
            ShowSimpleMessageBox?.Invoke(message);
        }

        private bool OnShowConfirmMessageBox(string message)
        {
            // A missing confirm hook returns false, so every action that needs confirmation is
            // cancelled.
            if (ShowConfirmMessageBox == null) { return false; }
            return ShowConfirmMessageBox(message);
        }

        private void OnShowWarningMessageBox(string message)
        {
            ShowWarningMessageBox?.Invoke(message);
        }

        private void OnShowErrorMessageBox(string message)
        {
            ShowErrorMessageBox?.Invoke(message);
        }

        private void OnShowProgressDialog(ProgressModel progress)
        {
            ShowProgressDialog?.Invoke(progress);
        }

        private void OnShowSettingDialog()
        {
            ShowSettingDialog?.Invoke();
        }
        #endregion

        private string GetErrorMessageFormat(string function, string cause)
        {
            // For example, ("設定書き込み", "X") yields the function name, the failure phrase, two line
            // breaks, then "X".
            return $"{function}に失敗しました。" + Environment.NewLine + Environment.NewLine + cause;
        }
    }
}
