/*
 * Code-behind whose only work is building the control from XAML.
 */
using System.Windows.Controls;

namespace PolicyEditorModule.Views
{
    public partial class FindPCPageTabView : UserControl
    {
      public FindPCPageTabView()
      {
        InitializeComponent();
      }
    }
}
