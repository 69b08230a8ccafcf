/*
 * Exercises the host name, Pconv sensor, modules and progress pieces through their models and view
 * models. Each test sets a view model property or calls a model method, then checks the model
 * field or config text that results. The Pconv and modules tests use a temporary copy of the
 * sample drive from TestDrive: they read config, change it, write it back, and read it again to
 * see what was saved. Dialogs and confirmations are replaced by delegates, so each branch can be
 * picked in code.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ConfigEditor.Model;
using ConfigEditor.ViewModel;
using Xunit;
using static ConfigEditor.Model.ProgressModel.ProgressResult;

namespace ConfigEditor.Tests
{
    /// <summary>The host name, Pconv and modules tabs, and the progress dialog's model.</summary>
    public class TabTests
    {
        [Fact]
        public void HostNameViewModel_PassesValidNameAndFlagsBadOne()
        {
            var model = new HostNameModel();
            var vm = new HostNameViewModel(model);

            vm.HostName.Value = "gw-01.local";
            Assert.False(vm.HasError.Value);
            Assert.Equal("gw-01.local", model.HostName);

            // A leading hyphen is the rejected case here. The test checks only the error flag, not
            // what the model holds afterwards.
            vm.HostName.Value = "-gw";
            Assert.True(vm.HasError.Value);
        }

        [Fact]
        public void Pconv_AddedSensorIsWrittenAndDeletedOnlyWhenConfirmed()
        {
            using var drive = new TestDrive();
            var failed = new List<string>();
            var pconv = PconvModel.ReadConfig(drive.ConfigDir, failed);
            // The delegate fills in the new sensor and returns true, so AddSensor takes the
            // accepted path.
            pconv.ShowSensorDialog = (sensor, _) => { sensor.SensorID = "AA:BB:CC:DD:EE:FF:00:11"; sensor.DisplayName = "added"; return true; };

            pconv.AddSensor();
            pconv.WriteConfig(drive.ConfigDir, failed);

            var reread = PconvModel.ReadConfig(drive.ConfigDir, failed);
            Assert.Empty(failed);
            // The sample config already holds one sensor, so the reread list has it first and the
            // added one second. Only the first has IsUsedIndividual set.
            Assert.Equal(2, reread.Sensors.Count);
            Assert.True(reread.Sensors[0].IsUsedIndividual);
            Assert.False(reread.Sensors[1].IsUsedIndividual);

            reread.Sensors[1].IsSelected = true;
            reread.ShowConfirmMessageBox = _ => false;
            // With the confirmation answering false, DeleteSensor leaves the selected sensor in
            // place. Answering true removes it and leaves only sensor1.
            reread.DeleteSensor();
            Assert.Equal(2, reread.Sensors.Count);
            reread.ShowConfirmMessageBox = _ => true;
            reread.DeleteSensor();
            Assert.Equal("sensor1", Assert.Single(reread.Sensors).DisplayName);
        }

        [Fact]
        public void SensorViewModel_UncheckedDisconnectThresholdClearedThenRetyped_ReachesTheModel()
        {
            var sensor = new Sensor { IsUsedIndividual = false, DisconnectThreshold = 120 };
            var vm = new SensorViewModel(sensor);

            // Emptying the box and typing again while IsUsedIndividual is false must still push
            // the parsed number, 150, into the model.
            vm.DisconnectThreshold.Value = "";
            vm.DisconnectThreshold.Value = "150";

            Assert.Equal(150u, sensor.DisconnectThreshold);
        }

        [Fact]
        public void ModulesViewModel_SwitchIsWrittenKeepingOtherLines()
        {
            using var drive = new TestDrive();
            drive.Write("modules.conf", "GATEWAY_ENABLE=1\nOTHER=x\nPCONV_ENABLE=0\n");
            var failed = new List<string>();
            var modules = ModulesModel.ReadConfig(drive.ConfigDir, failed);

            new ModulesViewModel(modules).IsEnabledPconv.Value = true;
            modules.WriteConfig(drive.ConfigDir, failed);

            // Only the PCONV_ENABLE value changes, from 0 to 1. The other lines keep their text
            // and order.
            Assert.Equal("GATEWAY_ENABLE=1\nOTHER=x\nPCONV_ENABLE=1\n", drive.Read("modules.conf"));
        }

        [Fact]
        public async Task ProgressModel_ReportsCancelAndError()
        {
            var started = new TaskCompletionSource();
            // Do waits on an endless delay tied to the token, so it can end only by cancellation.
            // Awaiting started makes Cancel come after Do is already running.
            var progress = new ProgressModel { Do = async cts => { started.SetResult(); await Task.Delay(-1, cts.Token); } };
            var run = progress.Run();
            await started.Task;

            progress.Cancel();

            Assert.Equal(ProgressResults.Cancel, (await run).Result);
            // The same instance is run again with a Do that throws, and Run reports Error carrying
            // that exception instead of throwing it.
            progress.Do = _ => throw new ApplicationException("failed");
            var failed = await progress.Run();
            Assert.Equal((ProgressResults.Error, "failed"), (failed.Result, failed.Exception.Message));
        }
    }
}
