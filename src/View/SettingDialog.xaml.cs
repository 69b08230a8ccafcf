using System.Windows;
using ConfigEditor.ViewModel;

namespace ConfigEditor.View
{
    /// <summary>
    /// Loaded reads the current settings; the dialog service closes the window after OK saves.
    /// </summary>
    public partial class SettingDialog : Window
    {
        public SettingDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ((SettingViewModel)DataContext).LoadedCommand.Execute();
        }
    }
}
