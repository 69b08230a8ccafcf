using System;
using System.Windows;
using ConfigEditor.ViewModel;
using Microsoft.Toolkit.Mvvm.Messaging;

namespace ConfigEditor.View
{
    /// <summary>
    /// A PasswordBox cannot be bound, so it feeds Password here, is emptied when Password is
    /// emptied, and takes the focus again when the view model asks for it.
    /// </summary>
    public partial class PasswordDialog : Window
    {
        public PasswordDialog()
        {
            InitializeComponent();
        }

        private PasswordViewModel ViewModel => (PasswordViewModel)DataContext;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.Password.Subscribe(password =>
            {
                if (string.IsNullOrEmpty(password)) { PasswordBox.Clear(); }
            });
            WeakReferenceMessenger.Default.Register<PasswordViewModel.FocusPasswordBoxMessage>(this, _ => PasswordBox.Focus());
            PasswordBox.Focus();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.Password.Value = PasswordBox.Password;
        }
    }
}
