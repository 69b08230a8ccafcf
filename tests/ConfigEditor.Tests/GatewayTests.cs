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

            model.SelectedCertFile(broker);
            choice = "";
            model.SelectedCertFile(broker);

            Assert.Equal("/tmp/client.crt", broker.Certificate);
            Assert.Equal("/tmp/old.crt", asked[0].Item1);
            Assert.EndsWith("*.crt", asked[0].Item2);
        }

        [Fact]
        public void AddedCertificateBroker_IsWrittenWithItsFiles_AndDeletingItRemovesThem()
        {
            using var drive = new TestDrive();
            var failed = new List<string>();
            var gateway = new GatewayModel();
            var source = FileOperator.CreateUniqueTempDirectory();
            var files = new[] { "c.crt", "k.key", "r.pem" }.Select(f => Path.Combine(source, f)).ToArray();
            files.ForEach(f => File.WriteAllText(f, f));
            var edit = new EditMQTTBrokerModel { ShowFileBrowserDialog = (_, filter) => files.Single(f => filter.EndsWith(Path.GetExtension(f))) };
            gateway.ShowMQTTBrokerDialog = (broker, brokers) =>
            {
                broker.Name = "certs";
                edit.SelectedCertFile(broker);
                edit.SelectedPrivKeyFile(broker);
                edit.SelectedRootCAFile(broker);
                return !edit.NameDuplicateCheck(broker.Name, brokers);
            };

            gateway.AddMQTTBroker();
            gateway.WriteConfig(drive.ConfigDir, failed, DeviceTypes.GatewayV2);

            Assert.Empty(failed);
            Assert.True(Context.Instance.IsExistCertificateBroker);
            var written = (JObject)JObject.Parse(drive.Read("gateway.json"))["mqtt"]["brokers"][0];
            Assert.Equal((true, "cert1.crt", "priv1.key", "root1.pem"),
                ((bool)written["certs"], (string)written["certificate"], (string)written["privateKey"], (string)written["rootCA"]));
            Assert.Equal(files[0], File.ReadAllText(Path.Combine(drive.ConfigDir, "cert1.crt")));

            gateway.ShowConfirmMessageBox = _ => true;
            gateway.MQTTBrokers[0].IsSelected = true;
            gateway.DeleteMQTTBroker();
            gateway.WriteConfig(drive.ConfigDir, failed, DeviceTypes.GatewayV2);

            Assert.Empty(Directory.GetFiles(drive.ConfigDir, "*1.*"));
            Assert.False(Context.Instance.IsExistCertificateBroker);
            Directory.Delete(source, true);
        }

        [Fact]
        public void EditSyslogServer_EditsACopyAndNeedsOneSelection()
        {
            var gateway = new GatewayModel();
            gateway.SyslogServers.Add(new SyslogServer { Host = "127.0.0.1", IsSelected = true });
            gateway.ShowSyslogServerDialog = (server, _) => { server.Port = 514; return false; };

            gateway.EditSyslogServer();
            Assert.Equal(5555u, gateway.SyslogServers[0].Port);

            gateway.ShowSyslogServerDialog = (server, _) => { server.Port = 514; return true; };
            gateway.EditSyslogServer();
            Assert.Equal(514u, gateway.SyslogServers[0].Port);

            gateway.SyslogServers[0].IsSelected = false;
            Assert.Throws<System.ApplicationException>(() => gateway.EditSyslogServer());
        }

        [Fact]
        public void SyslogServerViewModel_PortClearedThenRetyped_ReachesTheModel()
        {
            var server = new SyslogServer { Port = 514 };
            var vm = new ConfigEditor.ViewModel.SyslogServerViewModel(server);

            vm.Port.Value = "";
            vm.Port.Value = "1514";

            Assert.Equal(1514u, server.Port);
        }
    }
}
