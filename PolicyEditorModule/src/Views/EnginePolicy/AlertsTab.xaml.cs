using System.Windows.Controls;

namespace PolicyEditorModule.Views.EnginePolicy
{
    /// <summary>
    /// Interaction logic for AlertsTab.xaml
    /// </summary>
    public partial class AlertsTab : UserControl
    {
        public AlertsTab()
        {
            // InitializeComponent builds the controls declared in the paired XAML file.
            InitializeComponent();
            
        }
    }
}
