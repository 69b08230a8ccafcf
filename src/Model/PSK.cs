/*
 * Observable holder for a pre-shared key password and a flag saying whether that password is
 * encrypted.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;
using System;

namespace ConfigEditor.Model
{
    public class PSK : ObservableObject
    {
        /// <summary>
        /// Starts as an empty string so an unset password is never null.
        /// </summary>
        private string _password = "";

        public String Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }
        
        private bool _isEncrypted;
        public bool IsEncrypted
        {
            get => _isEncrypted;
            set => SetProperty(ref _isEncrypted, value);
        }
    }
}
