using System.Windows.Controls;

namespace PolicyEditorModule.Views
{
    /// <summary>
    /// Interaction logic for UIPolicyView.xaml
    /// </summary>
    public partial class UIPolicyView : UserControl
    {
        public UIPolicyView()
        {
            // InitializeComponent builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
