using System.Windows.Controls;

namespace PolicyEditorModule.Views.EnginePolicy
{
    /// <summary>
    /// Interaction logic for ApplicationsTab.xaml
    /// </summary>
    public partial class ApplicationsTab : UserControl
    {
        public ApplicationsTab()
        {
            // InitializeComponent builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
