/*
 * Tests ChronyModel reading and writing chrony.conf in a TestDrive config folder, and
 * ChronyViewModel following Context's time sync. ReadConfig takes the folder and a list to which
 * it adds the names of files it could not read, and returns a model even then; WriteConfig writes
 * back with the same list. The file holds KEY=value lines, with 1 and 0 standing for true and
 * false.
 */
using System.Collections.Generic;
using System.IO;
using ConfigEditor.Model;
using ConfigEditor.ViewModel;
using Xunit;

namespace ConfigEditor.Tests
{
    /// <summary>The chrony tab: chrony.conf and time sync.</summary>
    public class ChronyTests
    {
        [Fact]
        public void WriteConfig_ChangedValues_KeepsOtherLinesAndReadsBack()
        {
            using var drive = new TestDrive();
            // Trace: HOST gives Host, and DEFAULT_POLLING=1, SERVER=0, LINUX=1 give true, false,
            // true; the comment line must survive the later write.
            drive.Write("chrony.conf", "# own line\nHOST=ntp.example.com\nDEFAULT_POLLING=1\nSERVER=0\nLINUX=1\n");
            var failed = new List<string>();
            var chrony = ChronyModel.ReadConfig(drive.ConfigDir, failed);
            Assert.Equal(("ntp.example.com", true, false, true), (chrony.Host, chrony.IsDefaultPolling, chrony.IsServer, chrony.IsLinux));

            chrony.Host = "time.example.com";
            chrony.IsDefaultPolling = false;
            chrony.IsServer = true;
            chrony.IsLinux = false;
            chrony.WriteConfig(drive.ConfigDir, failed);

            Assert.Empty(failed);
            // Only values change: the comment line and the key order stay as they were, and the
            // failure list stays empty.
            Assert.Equal("# own line\nHOST=time.example.com\nDEFAULT_POLLING=0\nSERVER=1\nLINUX=0\n", drive.Read("chrony.conf"));
            var reread = ChronyModel.ReadConfig(drive.ConfigDir, failed);
            Assert.Equal(("time.example.com", false, true, false), (reread.Host, reread.IsDefaultPolling, reread.IsServer, reread.IsLinux));
        }

        [Fact]
        public void ReadConfig_MissingFile_IsRecordedAndWritesFromTheTemplate()
        {
            using var drive = new TestDrive();
            File.Delete(Path.Combine(drive.ConfigDir, "chrony.conf"));
            var failed = new List<string>();

            // A missing file is named in failed, and the model takes defaults: empty host and all
            // three flags true.
            var chrony = ChronyModel.ReadConfig(drive.ConfigDir, failed);

            Assert.Equal(new[] { "chrony.conf" }, failed);
            Assert.Equal(("", true, true, true), (chrony.Host, chrony.IsDefaultPolling, chrony.IsServer, chrony.IsLinux));
            chrony.Host = "ntp.example.com";
            chrony.WriteConfig(drive.ConfigDir, failed);
            // Writing a model read from no file produces the four keys in a fixed order with the
            // flags as 1.
            Assert.Equal("HOST=ntp.example.com\nDEFAULT_POLLING=1\nSERVER=1\nLINUX=1\n", drive.Read("chrony.conf"));
        }

        [Fact]
        public void ChronyViewModel_CertificateBroker_TurnsTimeSyncOn()
        {
            // Starting from false makes the later assignment a real change; the last line sets it
            // back because Context is shared.
            Context.Instance.IsExistCertificateBroker = false;
            var vm = new ChronyViewModel(new ChronyModel());
            vm.TimeSync.Value = false;

            // Setting IsExistCertificateBroker to true turns Context.TimeSync on, and the view
            // model's TimeSync follows although it was just set false.
            Context.Instance.IsExistCertificateBroker = true;

            Assert.True(Context.Instance.TimeSync);
            Assert.True(vm.TimeSync.Value);
            Context.Instance.IsExistCertificateBroker = false;
        }
    }
}
