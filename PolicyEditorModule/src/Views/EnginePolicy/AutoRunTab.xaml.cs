using System.Windows.Controls;

namespace PolicyEditorModule.Views.EnginePolicy
{
    /// <summary>
    /// Interaction logic for AutoRunTab.xaml
    /// </summary>
    public partial class AutoRunTab : UserControl
    {
        public AutoRunTab()
        {
            // InitializeComponent builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
