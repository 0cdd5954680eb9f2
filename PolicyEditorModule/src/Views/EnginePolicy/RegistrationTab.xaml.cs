using System.Windows.Controls;

namespace PolicyEditorModule.Views.EnginePolicy
{
    /// <summary>
    /// Interaction logic for RegistrationTab.xaml
    /// </summary>
    public partial class RegistrationTab : UserControl
    {
        public RegistrationTab()
        {
            // InitializeComponent builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
