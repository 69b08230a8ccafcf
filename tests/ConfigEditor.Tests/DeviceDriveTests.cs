/*
 * Tests MainModel's read, write and restore of a device drive built by TestDrive: a root with
 * version.txt, whose text sets the device type and version, and a config folder of sample files.
 * TestDrive exposes the model with its dialogs replaced: LastResult and Messages record what the
 * progress dialog ended with and the messages shown, and FolderToChoose answers the folder picker.
 * ReadDeviceConfig fills every section model and sets Context.CanEdited; WriteDeviceConfig makes a
 * backup under ConfigBackupDir/Backups/<type name>/<timestamp> before writing and is refused when
 * the type changed after the read; Restore reads a chosen backup. DeviceInfoReader and
 * Device.NameToDeviceTypes are checked directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ConfigEditor.Model;
using Xunit;
using static ConfigEditor.Model.ProgressModel.ProgressResult;

namespace ConfigEditor.Tests
{
    /// <summary>Reading, writing and restoring the device's drive through MainModel.</summary>
    public class DeviceDriveTests
    {
        [Fact]
        public void ReadDeviceConfig_GatewayV2_FillsEverySection()
        {
            using var drive = new TestDrive();

            drive.Model.ReadDeviceConfig();

            var m = drive.Model;
            // Success with no messages and CanEdited true is what a drive whose files all read
            // looks like.
            Assert.Equal(ProgressResults.Success, drive.LastResult.Result);
            Assert.Empty(drive.Messages);
            Assert.True(Context.Instance.CanEdited);
            // Context.DeviceType.Name holds the display name, not the enum name.
            Assert.Equal("ゲートウェイV2", Context.Instance.DeviceType.Name);
            Assert.Equal("2.1.0", m.DeviceVersion);
            Assert.Equal("B8:27:EB:12:34:56", m.GatewayID);
            Assert.Equal("192.168.10.20", m.Network.EthInterface.IPAddress);
            Assert.Equal("sample-ssid", m.Network.WlanInterface.SSID);
            Assert.Equal("sample.apn", m.Network.LTEInterface.APN);
            Assert.Equal("ntp.example.com", m.Chrony.Host);
            Assert.Equal("sample-gw", m.HostName.HostName);
            Assert.Equal("broker1", m.Gateway.MQTTBrokers.Single().Name);
            Assert.Equal("endpoint1", m.Gateway.HTTPEndpoints.Single().Name);
            Assert.Equal(5555u, m.Gateway.SyslogServers.Single().Port);
            Assert.Equal(120u, Context.Instance.TimeSyncTimeout);
            Assert.Equal(120u, m.Pconv.Sensors.Single().DisconnectThreshold);
            Assert.Equal("gateway1", m.Pconv.SensorGateways.Single().DisplayName);
            Assert.True(m.Modules.IsEnabledPconv);
        }

        [Fact]
        public void ReadDeviceConfig_Pconv_ReadsItsSectionsAndTimeSyncMarker()
        {
            using var drive = new TestDrive("Pconv 1.0.0");
            // An empty pconv_ntp_check_off marker file in the config folder is what turns time
            // sync off for a Pconv drive, overriding the true set before the read.
            drive.Write("pconv_ntp_check_off", "");
            Context.Instance.TimeSync = true;

            drive.Model.ReadDeviceConfig();

            Assert.Equal(DeviceTypes.Pconv, Context.Instance.DeviceType.Value);
            // A Pconv drive yields no gateway ID, so GatewayID holds the failure text, and the
            // gateway section stays empty.
            Assert.Equal("取得失敗", drive.Model.GatewayID);
            Assert.Single(drive.Model.Pconv.Sensors);
            Assert.Empty(drive.Model.Gateway.MQTTBrokers);
            Assert.False(Context.Instance.TimeSync);
        }

        [Fact]
        public void ReadDeviceConfig_Gateway_ReadsWdtAndTimeSyncFromGatewayJson()
        {
            using var drive = new TestDrive("Gateway 1.0.0");
            // For a plain Gateway, the wdt and waitSync flags in gateway.json set IsEnabledWDT and
            // TimeSync; both are switched to false here to see the read follow them.
            drive.Write("gateway.json", drive.Read("gateway.json").Replace("\"wdt\": true", "\"wdt\": false").Replace("\"waitSync\": true", "\"waitSync\": false"));
            Context.Instance.TimeSync = true;

            drive.Model.ReadDeviceConfig();

            Assert.False(drive.Model.Gateway.IsEnabledWDT);
            Assert.False(Context.Instance.TimeSync);
            // The same gateway.json that gives a V2 drive one HTTP endpoint gives none for a plain
            // Gateway.
            Assert.Empty(drive.Model.Gateway.HTTPEndpoints);
        }

        [Theory]
        [InlineData("version.txt", "機器情報取得に失敗しました")]
        [InlineData("config", "configフォルダが存在しません")]
        public void ReadDeviceConfig_DriveWithoutPart_FailsAndStaysUneditable(string part, string message)
        {
            using var drive = new TestDrive();
            var path = Path.Combine(drive.Root, part);
            // version.txt is a file and config is a folder, so each is removed the matching way;
            // either loss ends the read in Error with its message and leaves editing off.
            if (File.Exists(path)) { File.Delete(path); } else { Directory.Delete(path, true); }

            drive.Model.ReadDeviceConfig();

            Assert.Equal(ProgressResults.Error, drive.LastResult.Result);
            Assert.Contains(message, drive.LastResult.Exception.Message);
            Assert.False(Context.Instance.CanEdited);
        }

        [Fact]
        public void WriteDeviceConfig_WritesEditsAndMarkersAfterBackup_AndRestoreReadsTheBackup()
        {
            using var drive = new TestDrive();
            drive.Model.ReadDeviceConfig();
            drive.Model.HostName.HostName = "edited-gw";
            // Erase EEPROM on and time sync off are what make the write create the erase_eeprom
            // and pconv_ntp_check_off markers.
            drive.Model.IsSetEraseEeprom = true;
            Context.Instance.TimeSync = false;

            drive.Model.WriteDeviceConfig();

            Assert.Equal(ProgressResults.Success, drive.LastResult.Result);
            Assert.Equal("edited-gw", drive.Read("hostname.conf"));
            // The host name is also written into the eth keyfile as dhcp-hostname, with spaces
            // around the equals sign.
            Assert.Contains("dhcp-hostname = edited-gw", drive.Read("con-eth0.nmconnection"));
            Assert.True(File.Exists(Path.Combine(drive.ConfigDir, "erase_eeprom")));
            Assert.True(File.Exists(Path.Combine(drive.ConfigDir, "pconv_ntp_check_off")));
            // The backup is one timestamped folder under Backups and the type's display name; it
            // was taken before writing, so it still holds the old name with its trailing newline,
            // while the written hostname.conf has none.
            var stamp = Directory.GetDirectories(Path.Combine(AppConfManager.Instance.Conf.ConfigBackupDir, "Backups", "ゲートウェイV2")).Single();
            Assert.Equal("sample-gw\n", File.ReadAllText(Path.Combine(stamp, "config", "hostname.conf")));

            // Restore reads the folder the picker returns, bringing back the backed-up type and
            // host name.
            drive.FolderToChoose = stamp;
            drive.Model.Restore();

            Assert.Equal(DeviceTypes.GatewayV2, Context.Instance.DeviceType.Value);
            Assert.Equal("sample-gw", drive.Model.HostName.HostName);

            // Reading back keeps time sync off, and a write with the options cleared removes both markers.
            drive.Model.ReadDeviceConfig();
            Assert.False(Context.Instance.TimeSync);
            drive.Model.IsSetEraseEeprom = false;
            Context.Instance.TimeSync = true;
            drive.Model.WriteDeviceConfig();
            Assert.False(File.Exists(Path.Combine(drive.ConfigDir, "erase_eeprom")));
            Assert.False(File.Exists(Path.Combine(drive.ConfigDir, "pconv_ntp_check_off")));
        }

        [Fact]
        public void WriteDeviceConfig_DeviceTypeChangedSinceRead_IsRefused()
        {
            using var drive = new TestDrive();
            drive.Model.ReadDeviceConfig();
            // Changing version.txt after the read makes the device type differ, so the write ends
            // in Error before any Backups folder is made.
            File.WriteAllText(Path.Combine(drive.Root, "version.txt"), "Pconv 1.0.0");

            drive.Model.WriteDeviceConfig();

            Assert.Equal(ProgressResults.Error, drive.LastResult.Result);
            Assert.Contains("機器種別が設定読み込み時と異なります", drive.LastResult.Exception.Message);
            Assert.False(Directory.Exists(Path.Combine(AppConfManager.Instance.Conf.ConfigBackupDir, "Backups")));
        }

        [Fact]
        public void Restore_FolderNotNamedAsATimeStamp_IsRefused()
        {
            using var drive = new TestDrive();
            // The drive root is not named as a yyyyMMddHHmmss timestamp, so Restore throws and its
            // message names that format.
            drive.FolderToChoose = drive.Root;

            var ex = Assert.Throws<ApplicationException>(() => drive.Model.Restore());
            Assert.Contains("yyyyMMddHHmmss", ex.Message);
        }

        [Fact]
        public void ReadDeviceConfig_CancelledAtOnce_EndsAsCancelWithNoError()
        {
            using var drive = new TestDrive();
            var show = drive.Model.ShowProgressDialog;
            // Wraps the progress dialog so the work cancels its own token source before running;
            // the original dialog still runs it, and the read then ends as Cancel with no
            // exception, no message and editing off.
            drive.Model.ShowProgressDialog = p =>
            {
                var work = p.Do;
                p.Do = cts => { cts.Cancel(); return work(cts); };
                show(p);
            };

            drive.Model.ReadDeviceConfig();

            Assert.Equal(ProgressResults.Cancel, drive.LastResult.Result);
            Assert.Null(drive.LastResult.Exception);
            Assert.Empty(drive.Messages);
            Assert.False(Context.Instance.CanEdited);
        }

        [Fact]
        public void DeviceInfoReader_RejectsUnknownType()
        {
            using var drive = new TestDrive("Unknown 1.0.0");
            // Version text with an unknown type name makes GetDeviceTypesAndVersion throw
            // ApplicationException.
            Assert.Throws<ApplicationException>(() => DeviceInfoReader.GetDeviceTypesAndVersion(drive.Root, new CancellationTokenSource()));
        }

        [Fact]
        public void NameToDeviceTypes_MatchesDisplayNamesOnly()
        {
            // The display name maps to its type, while the enum's own name "Pconv" gives Unknown.
            Assert.Equal(DeviceTypes.Pconv, Device.NameToDeviceTypes("プロトコル変換機"));
            Assert.Equal(DeviceTypes.Unknown, Device.NameToDeviceTypes("Pconv"));
        }
    }
}
