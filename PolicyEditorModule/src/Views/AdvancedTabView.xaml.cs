/*
 * Code-behind that loads its XAML and, when either popup opens, moves keyboard focus to a named
 * input field so typing can start at once.
 */
using System.Windows.Controls;
using System.Windows;

namespace PolicyEditorModule.Views
{
  public partial class AdvancedTabView
  {
    public AdvancedTabView()
    {
      InitializeComponent();
    }

    private void FileFilterPopup_Opened(object sender, System.EventArgs e)
    {
      FileSpec.Focus();
    }

    private void DriveMappingPopup_Opened(object sender, System.EventArgs e)
    {
      tbSource.Focus();
    }
  }
}
