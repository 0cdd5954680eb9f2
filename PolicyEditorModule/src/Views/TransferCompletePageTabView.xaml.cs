using System.Windows.Controls;

namespace PolicyEditorModule.Views
{
    /// <summary>
    /// Interaction logic for TransferCompletePageTabView.xaml
    /// </summary>
    public partial class TransferCompletePageTabView : UserControl
    {
        public TransferCompletePageTabView()
        {
            // InitializeComponent builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
