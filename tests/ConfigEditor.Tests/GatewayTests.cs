/*
 * Tests the gateway section: EditMQTTBrokerModel's duplicate-name check and file choice,
 * GatewayModel adding, deleting and writing MQTT brokers whose certificate files are copied into
 * the config folder under numbered names, syslog server editing, and the view models' validation.
 * Dialogs are replaced by lambdas: ShowFileBrowserDialog gets the current path and a filter and
 * returns a path, with "" standing for cancel; ShowMQTTBrokerDialog and ShowSyslogServerDialog get
 * the item and the list and return whether to keep the edit.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ConfigEditor.Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConfigEditor.Tests
{
    /// <summary>The gateway tab: brokers with their certificate files, and the list rules.</summary>
    public class GatewayTests
    {
        [Fact]
        public void NameDuplicateCheck_OnlyAnotherBrokersNameIsTaken()
        {
            var model = new EditMQTTBrokerModel();
            var brokers = new[] { new MQTTBroker { Name = "a", IsSelected = true }, new MQTTBroker { Name = "b" } };

            // The selected broker is the one being edited, so its own name "a" counts as free;
            // only "b", held by another broker, is a duplicate, and the unused "c" is free.
            Assert.False(model.NameDuplicateCheck("c", brokers));
            Assert.False(model.NameDuplicateCheck("a", brokers));
            Assert.True(model.NameDuplicateCheck("b", brokers));
        }

        [Fact]
        public void SelectedCertFile_ChosenFileLandsAndCancelChangesNothing()
        {
            var asked = new List<(string, string)>();
            var choice = "/tmp/client.crt";
            var model = new EditMQTTBrokerModel { ShowFileBrowserDialog = (file, filter) => { asked.Add((file, filter)); return choice; } };
            var broker = new MQTTBroker { Certificate = "/tmp/old.crt" };

            // Trace: the first call is given the old path and a filter ending in *.crt and sets
            // the new file; the second gets "" back and leaves the chosen file in place.
            model.SelectedCertFile(broker);
            choice = "";
            model.SelectedCertFile(broker);

            Assert.Equal("/tmp/client.crt", broker.Certificate);
            Assert.Equal("/tmp/old.crt", asked[0].Item1);
            Assert.EndsWith("*.crt", asked[0].Item2);
        }

        [Fact]
        public void AddedCertificateBrokers_AreWrittenWithTheirFiles_AndDeletingThemRemovesThem()
        {
            using var drive = new TestDrive();
            var failed = new List<string>();
            var gateway = new GatewayModel();
            var source = FileOperator.CreateUniqueTempDirectory();
            var files = new[] { "c.crt", "k.key", "r.pem" }.Select(f => Path.Combine(source, f)).ToArray();
            files.ForEach(f => File.WriteAllText(f, f));
            // The fake file dialog returns the source file whose extension ends the filter, so the
            // certificate gets c.crt, the private key k.key and the root CA r.pem.
            var edit = new EditMQTTBrokerModel { ShowFileBrowserDialog = (_, filter) => files.Single(f => filter.EndsWith(Path.GetExtension(f))) };
            gateway.ShowMQTTBrokerDialog = (broker, brokers) =>
            {
                // Naming from the list's count keeps the two added brokers apart, so the duplicate
                // check passes and each add is accepted.
                broker.Name = "certs" + brokers.Count();
                edit.SelectedCertFile(broker);
                edit.SelectedPrivKeyFile(broker);
                edit.SelectedRootCAFile(broker);
                return !edit.NameDuplicateCheck(broker.Name, brokers);
            };

            gateway.AddMQTTBroker();
            gateway.AddMQTTBroker();
            // Writing for GatewayV2 puts the brokers in gateway.json and copies their files into
            // the config folder.
            gateway.WriteConfig(drive.ConfigDir, failed, DeviceTypes.GatewayV2);

            Assert.Empty(failed);
            // Writing a broker that uses certificates sets Context.IsExistCertificateBroker.
            Assert.True(Context.Instance.IsExistCertificateBroker);
            // The second broker, index 1, is written with certs true and files named cert2.crt,
            // priv2.key and root2.pem, numbered by list position from 1; cert2.crt holds the text
            // of the source c.crt.
            var written = (JObject)JObject.Parse(drive.Read("gateway.json"))["mqtt"]["brokers"][1];
            Assert.Equal((true, "cert2.crt", "priv2.key", "root2.pem"),
                ((bool)written["certs"], (string)written["certificate"], (string)written["privateKey"], (string)written["rootCA"]));
            Assert.Equal(files[0], File.ReadAllText(Path.Combine(drive.ConfigDir, "cert2.crt")));

            // Deleting the first renames the second's files to cert1 and so on; saving twice
            // without a reload must find them under their new names.
            var reread = GatewayModel.ReadConfig(drive.ConfigDir, failed, DeviceTypes.GatewayV2);
            // The delete confirmation is answered yes so DeleteMQTTBroker goes ahead.
            reread.ShowConfirmMessageBox = _ => true;
            reread.MQTTBrokers[0].IsSelected = true;
            reread.DeleteMQTTBroker();
            reread.WriteConfig(drive.ConfigDir, failed, DeviceTypes.GatewayV2);
            reread.WriteConfig(drive.ConfigDir, failed, DeviceTypes.GatewayV2);

            Assert.Empty(failed);
            // No file numbered 2 is left, and what was the second broker's key now sits in
            // priv1.key.
            Assert.Empty(Directory.GetFiles(drive.ConfigDir, "*2.*"));
            Assert.Equal(files[1], File.ReadAllText(Path.Combine(drive.ConfigDir, "priv1.key")));

            reread.MQTTBrokers[0].IsSelected = true;
            reread.DeleteMQTTBroker();
            reread.WriteConfig(drive.ConfigDir, failed, DeviceTypes.GatewayV2);

            // Removing the last certificate broker deletes its numbered files and clears the
            // Context flag.
            Assert.Empty(Directory.GetFiles(drive.ConfigDir, "*1.*"));
            Assert.False(Context.Instance.IsExistCertificateBroker);
            Directory.Delete(source, true);
        }

        [Fact]
        public void EditSyslogServer_EditsACopyAndNeedsOneSelection()
        {
            var gateway = new GatewayModel();
            gateway.SyslogServers.Add(new SyslogServer { Host = "127.0.0.1", IsSelected = true });
            // The dialog gets a copy: returning false drops the Port change, so the port stays at
            // 5555, the value the new SyslogServer had.
            gateway.ShowSyslogServerDialog = (server, _) => { server.Port = 514; return false; };

            gateway.EditSyslogServer();
            Assert.Equal(5555u, gateway.SyslogServers[0].Port);

            gateway.ShowSyslogServerDialog = (server, _) => { server.Port = 514; return true; };
            // Returning true copies the edit back, so the port becomes 514.
            gateway.EditSyslogServer();
            Assert.Equal(514u, gateway.SyslogServers[0].Port);

            gateway.SyslogServers[0].IsSelected = false;
            // With no server selected, EditSyslogServer throws ApplicationException.
            Assert.Throws<System.ApplicationException>(() => gateway.EditSyslogServer());
        }

        [Fact]
        public void SyslogServerViewModel_PortClearedThenRetyped_ReachesTheModel()
        {
            var server = new SyslogServer { Port = 514 };
            var vm = new ConfigEditor.ViewModel.SyslogServerViewModel(server);

            // The empty text in between does not stop the later number from reaching server.Port
            // as 1514.
            vm.Port.Value = "";
            vm.Port.Value = "1514";

            Assert.Equal(1514u, server.Port);
        }

        [Fact]
        public void GatewayViewModels_AcceptLongTimeoutsAndFlagABadPrivateKey()
        {
            var model = new GatewayModel();
            var vm = new ConfigEditor.ViewModel.GatewayViewModel(model);

            // Timeouts of 300 and 1000 pass validation and reach the model as unsigned values.
            vm.DataReceiveTimeout.Value = "300";
            vm.StateCheckTimeout.Value = "1000";

            Assert.Equal((300u, 1000u), (model.DataReceiveTimeout, model.StateCheckTimeout));
            Assert.False(vm.HasError.Value);

            var broker = new ConfigEditor.ViewModel.MQTTBrokerViewModel(new MQTTBroker
                { Name = "b", Endpoint = "mqtt.example.com", Port = 8883, Topic = "t", QueueSize = 10, ReportInterval = 60 });
            // A broker with every field filled and no certificate files has no error; a private
            // key path to a file that does not exist sets HasError.
            Assert.False(broker.HasError.Value);
            broker.PrivateKey.Value = "/no/such/client.key";
            Assert.True(broker.HasError.Value);
        }
    }
}
