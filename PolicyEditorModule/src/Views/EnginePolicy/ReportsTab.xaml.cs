using System.Windows.Controls;

namespace PolicyEditorModule.Views.EnginePolicy
{
    /// <summary>
    /// Interaction logic for ReportsTab.xaml
    /// </summary>
    public partial class ReportsTab : UserControl
    {
        public ReportsTab()
        {
            // InitializeComponent builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
