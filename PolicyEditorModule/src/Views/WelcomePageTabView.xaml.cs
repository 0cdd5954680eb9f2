using System.Windows.Controls;

namespace PolicyEditorModule.Views
{
    /// <summary>
    /// Interaction logic for WelcomePageTabView.xaml
    /// </summary>
    public partial class WelcomePageTabView : UserControl
    {
        public WelcomePageTabView()
        {
            // InitializeComponent builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
