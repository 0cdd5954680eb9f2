using System.Windows.Controls;

namespace PolicyEditorModule.Views
{
    /// <summary>
    /// Interaction logic for PolicyEditorView.xaml
    /// </summary>
    public partial class PolicyEditorView : UserControl
    {
        public PolicyEditorView()
        {
            // InitializeComponent builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
