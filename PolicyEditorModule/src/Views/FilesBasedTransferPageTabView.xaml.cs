/*
 * Code-behind with no logic of its own; the constructor only loads the control's XAML markup into
 * this instance.
 */
using System.Windows.Controls;

namespace PolicyEditorModule.Views
{
    /// <summary>
    /// Interaction logic for FilesBasedTransferPageTabView.xaml
    /// </summary>
    public partial class FilesBasedTransferPageTabView : UserControl
    {
        public FilesBasedTransferPageTabView()
        {
            InitializeComponent();
        }
    }
}
