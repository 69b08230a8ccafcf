using System.Windows;

namespace ConfigEditor.View
{
    /// <summary>
    /// Closed through the dialog service when its view model's DialogResult turns true.
    /// </summary>
    public partial class SyslogServerDialog : Window
    {
        public SyslogServerDialog()
        {
            InitializeComponent();
        }
    }
}
