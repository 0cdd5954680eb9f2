using System.Windows.Controls;

namespace PolicyEditorModule.Views
{
    /// <summary>
    /// Interaction logic for UsersPageTabView.xaml
    /// </summary>
    public partial class UsersPageTabView : UserControl
    {
        public UsersPageTabView()
        {
            // InitializeComponent builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
