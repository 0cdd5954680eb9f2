using System.Windows.Controls;

namespace PolicyEditorModule.Views
{
    /// <summary>
    /// Interaction logic for GetInstalledPageTabView.xaml
    /// </summary>
    public partial class GetInstalledPageTabView : UserControl
    {
        public GetInstalledPageTabView()
        {
            // InitializeComponent builds the controls declared in the paired XAML; nothing else
            // happens here.
            InitializeComponent();
        }
    }
}
