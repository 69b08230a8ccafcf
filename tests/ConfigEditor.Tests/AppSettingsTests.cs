/*
 * Tests the application settings and session state held by the singletons AppConfManager and
 * Context, driving MainModel, SettingModel and PasswordModel directly. The constructor and Dispose
 * both save a default AppConf and load it again, so each test starts and ends from the same
 * settings file. Dialog delegates such as ShowFolderBrowserDialog, ShowPasswordDialog and
 * ShowSimpleMessageBox are replaced by lambdas that record calls and return fixed answers, so no
 * window opens. Because this state is shared across the process, the assembly setting makes the
 * tests run one at a time.
 */
using System;
using System.IO;
using ConfigEditor.Model;
using Xunit;

namespace ConfigEditor.Tests
{
    /// <summary>Start-up, exit, settings, system mode and the about box.</summary>
    public class AppSettingsTests : IDisposable
    {
        /// <summary>
        /// Saving then loading makes Instance.Conf match the file, and the two Context flags are
        /// cleared because Context.Instance carries them over from any earlier test.
        /// </summary>
        public AppSettingsTests()
        {
            AppConfManager.Instance.Save(new AppConf());
            AppConfManager.Instance.Load();
            Context.Instance.IsAuthenticated = false;
            Context.Instance.IsSystemMode = false;
        }

        public void Dispose()
        {
            AppConfManager.Instance.Save(new AppConf());
            AppConfManager.Instance.Load();
        }

        [Fact]
        public void Setup_WithoutSettingsFile_WritesValidSettingsAndBackupsFolder()
        {
            // With no file, Setup must create one that passes Validate, plus a Backups folder
            // under ConfigBackupDir, and leave the session unauthenticated.
            File.Delete(AppPath.AppConfPath);

            new MainModel().Setup();

            Assert.True(AppConfManager.Instance.Validate());
            Assert.True(Directory.Exists(Path.Combine(AppConfManager.Instance.Conf.ConfigBackupDir, "Backups")));
            Assert.False(Context.Instance.IsAuthenticated);
        }

        [Fact]
        public void Setup_PasswordNotRequired_AuthenticatesAtOnce()
        {
            // When RequirePasswd is false, Setup marks the session authenticated without asking
            // for a password.
            AppConfManager.Instance.Save(new AppConf { RequirePasswd = false });

            new MainModel().Setup();

            Assert.True(Context.Instance.IsAuthenticated);
        }

        /// <summary>
        /// Both text that is not JSON and JSON whose field has the wrong type, a string where a
        /// bool is expected, make Validate return false.
        /// </summary>
        [Theory]
        [InlineData("not json")]
        [InlineData("{\"RequirePasswd\": \"yes\"}")]
        public void Validate_FileThatIsNotAppConf_Fails(string text)
        {
            File.WriteAllText(AppPath.AppConfPath, text);

            Assert.False(AppConfManager.Instance.Validate());
        }

        [Fact]
        public void SettingModel_SaveWritesChosenFolderAndLoadReadsItBack()
        {
            var folder = FileOperator.CreateUniqueTempDirectory();
            // The folder dialog is replaced by a lambda returning the temp folder, so
            // SelectConfigBackupDir sets it without a window.
            var setting = new SettingModel { ShowFolderBrowserDialog = (_, _) => folder };
            setting.Setup();

            setting.SelectConfigBackupDir();
            setting.Save();
            // Overwriting the value in memory shows that Load reads the saved file rather than
            // returning the current Conf.
            AppConfManager.Instance.Conf.ConfigBackupDir = "not saved";

            Assert.Equal(folder, AppConfManager.Instance.Load().ConfigBackupDir);
            Directory.Delete(folder);
        }

        [Fact]
        public void Exit_SavesSettings()
        {
            File.Delete(AppPath.AppConfPath);

            // Exit writes the settings file even when none existed before.
            new MainModel().Exit();

            Assert.True(AppConfManager.Instance.Validate());
        }

        [Fact]
        public void SwitchSystemMode_AsksPasswordOnlyToTurnOnUnauthenticated()
        {
            // asked counts calls to the password dialog and answer is what it returns; answer is
            // changed between calls.
            var asked = 0;
            var answer = false;
            Context.Instance.ShowPasswordDialog = () => { asked++; return answer; };

            // Trace: turning on with answer false asks once and stays off; with answer true it
            // asks again and turns on; turning off asks nothing, so asked ends at 2.
            Context.Instance.SwitchSystemMode();
            Assert.False(Context.Instance.IsSystemMode);

            answer = true;
            Context.Instance.SwitchSystemMode();
            Assert.True(Context.Instance.IsSystemMode);

            Context.Instance.SwitchSystemMode();
            Assert.False(Context.Instance.IsSystemMode);
            Assert.Equal(2, asked);
        }

        [Fact]
        public void PasswordValidation_WrongPassword_ThrowsAndClears()
        {
            // A wrong password makes PasswordValidation throw ApplicationException and also
            // empties Password.
            var model = new PasswordModel { Password = "wrong" };

            Assert.Throws<ApplicationException>(() => model.PasswordValidation());
            Assert.Equal("", model.Password);
        }

        [Fact]
        public void ShowVersion_ShowsNameAndVersion()
        {
            string message = null;
            var model = new MainModel { ShowSimpleMessageBox = m => message = m };

            model.ShowVersion();

            // The message is the display name, a newline, then "Version: 1.0.0".
            Assert.Equal($"{AppConst.DisplayAppName}\nVersion: 1.0.0", message);
        }

        [Fact]
        public void GetDrives_ListsDrivesAndSelectsTheFirst()
        {
            var model = new MainModel();

            // GetDrives fills Drives and selects index 0, so the test needs at least one drive on
            // the machine that runs it.
            model.GetDrives();

            Assert.NotEmpty(model.Drives);
            Assert.Equal(model.Drives[0], model.SelectedDrive);
        }
    }
}
