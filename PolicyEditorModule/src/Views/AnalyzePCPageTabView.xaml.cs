/*
 * Code-behind for a user control that does nothing beyond loading its XAML.
 */
using System.Windows.Controls;

namespace PolicyEditorModule.Views
{
    public partial class AnalyzePCPageTabView : UserControl
    {
        public AnalyzePCPageTabView()
        {
            InitializeComponent();
        }
    }
}
