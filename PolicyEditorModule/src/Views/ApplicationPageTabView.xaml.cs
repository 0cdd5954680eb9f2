/*
 * Code-behind whose constructor just builds the control's XAML-defined tree.
 */
using System.Windows.Controls;

namespace PolicyEditorModule.Views
{
    public partial class ApplicationPageTabView : UserControl
    {
      public ApplicationPageTabView()
      {
        InitializeComponent();
      }
    }
}
