/*
 * Code-behind for a user control that only runs InitializeComponent when constructed.
 */
using System.Windows.Controls;

namespace PolicyEditorModule.Views
{
    public partial class FilesBasedAnalyzePageTabView : UserControl
    {
        public FilesBasedAnalyzePageTabView()
        {
            InitializeComponent();
        }
    }
}
