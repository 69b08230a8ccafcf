/*
 * Builds a throwaway drive for tests by copying the sample drive from the build output into a
 * unique temp folder. Config files under that copy are then read and written by name. The
 * constructor also sets process-wide state, namely Context.Instance and the backup folder in
 * AppConfManager, and wires MainModel's dialogs to fixed answers. Dispose puts the backup folder
 * back to the common app data path and deletes the temp folder with everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ConfigEditor.Model;

namespace ConfigEditor.Tests
{
    /// <summary>
    /// A copy of stubs/SampleDrive in a temp folder, and a MainModel joined to it as MainViewModel
    /// joins it: the progress dialog runs the ProgressModel, confirmations answer yes and message
    /// boxes are recorded.
    /// </summary>
    public sealed class TestDrive : IDisposable
    {
        private readonly string _temp = FileOperator.CreateUniqueTempDirectory();
        public string Root => Path.Combine(_temp, "SampleDrive");
        public string ConfigDir => Path.Combine(Root, "config");
        public MainModel Model { get; } = new MainModel();
        public ProgressModel.ProgressResult LastResult { get; private set; }
        public List<string> Messages { get; } = new List<string>();
        public string FolderToChoose { get; set; } = "";

        public TestDrive(string version = null)
        {
            FileOperator.CopyDirectory(Path.Combine(AppContext.BaseDirectory, "SampleDrive"), _temp);
            // A given version replaces version.txt in the copy only, so the sample drive in the
            // build output stays unchanged.
            if (version != null) { File.WriteAllText(Path.Combine(Root, "version.txt"), version); }
            Context.Instance.CanEdited = false;
            Context.Instance.DeviceType = new DeviceType();
            AppConfManager.Instance.Conf.ConfigBackupDir = Path.Combine(_temp, "backup");
            Model.SelectedDrive = Root;
            // Run is waited on synchronously, so a model call that shows the progress dialog
            // returns only after the work ends, with its result kept in LastResult.
            Model.ShowProgressDialog = p => LastResult = p.Run().GetAwaiter().GetResult();
            Model.ShowConfirmMessageBox = _ => true;
            Model.ShowFolderBrowserDialog = (_, _) => FolderToChoose;
            // All three message kinds go into the one Messages list, in the order they are shown.
            Model.ShowSimpleMessageBox = Messages.Add;
            Model.ShowWarningMessageBox = Messages.Add;
            Model.ShowErrorMessageBox = Messages.Add;
        }

        public string Read(string file) => File.ReadAllText(Path.Combine(ConfigDir, file));

        public void Write(string file, string text) => File.WriteAllText(Path.Combine(ConfigDir, file), text);

        public void Dispose()
        {
            AppConfManager.Instance.Conf.ConfigBackupDir = AppPath.CommonAppDataPath;
            Directory.Delete(_temp, true);
        }
    }
}
