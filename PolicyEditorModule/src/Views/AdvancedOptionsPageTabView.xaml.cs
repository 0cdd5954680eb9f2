/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace PolicyEditorModule.Views
{
    public partial class AdvancedOptionsPageTabView : UserControl
    {
      public AdvancedOptionsPageTabView()
      {
        InitializeComponent();
      }
    }
}
