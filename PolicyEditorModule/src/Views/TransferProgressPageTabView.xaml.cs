using System.Windows.Controls;

namespace PolicyEditorModule.Views
{
    /// <summary>
    /// Interaction logic for TransferProgressPageTabView.xaml
    /// </summary>
    public partial class TransferProgressPageTabView : UserControl
    {
        public TransferProgressPageTabView()
        {
            // InitializeComponent builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
