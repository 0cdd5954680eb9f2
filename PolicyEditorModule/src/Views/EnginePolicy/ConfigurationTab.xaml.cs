using System.Windows.Controls;

namespace PolicyEditorModule.Views.EnginePolicy
{
    /// <summary>
    /// Interaction logic for ConfigurationTab.xaml
    /// </summary>
    public partial class ConfigurationTab : UserControl
    {
        public ConfigurationTab()
        {
            // InitializeComponent builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
