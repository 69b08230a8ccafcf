/*
 * UserControl whose code only loads its XAML layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace ConfigEditor.View
{
    public partial class NetworkView : UserControl
    {
        public NetworkView()
        {
            InitializeComponent();
        }
    }
}
