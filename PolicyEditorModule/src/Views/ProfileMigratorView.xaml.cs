using System.Windows.Controls;

namespace PolicyEditorModule.Views
{
    /// <summary>
    /// Interaction logic for ProfileMigratorView.xaml
    /// </summary>
    public partial class ProfileMigratorView : UserControl
    {
        public ProfileMigratorView()
        {
            // InitializeComponent builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
