using System.Windows;
using ConfigEditor.ViewModel;

namespace ConfigEditor.View
{
    /// <summary>
    /// Loaded starts the work; the dialog service closes the window when it ends.
    /// </summary>
    public partial class ProgressDialog : Window
    {
        public ProgressDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ((ProgressViewModel)DataContext).LoadedCommand.Execute();
        }
    }
}
