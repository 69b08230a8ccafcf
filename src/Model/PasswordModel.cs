/*
 * Holds the password entered in the UI and checks it against one fixed literal, clearing the entry
 * and throwing when it does not match.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace ConfigEditor.Model
{
    public class PasswordModel : ObservableObject
    {
        #region プロパティ定義部

        // パスワード
        private string _password = "";
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        #endregion

        public void PasswordValidation()
        {
            AppLog.Info("[Passwd] OKCommand");

            // On a mismatch the property is cleared before the exception, so the bound input
            // empties before the error reaches the caller.
            if (Password != "<PASSWORD>")
            {
                Password = "";
                throw new System.ApplicationException("パスワードに誤りがあります。");
            }

        }

    }
}
