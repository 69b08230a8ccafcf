/*
 * UserControl whose code only loads its XAML layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace ConfigEditor.View
{
    public partial class ModulesView : UserControl
    {
        public ModulesView()
        {
            InitializeComponent();
        }
    }
}
