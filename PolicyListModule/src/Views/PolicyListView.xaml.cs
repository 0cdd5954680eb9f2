using System;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace PolicyListModule.Views
{
  public partial class PolicyListView : UserControl
  {
    public PolicyListView()
    {
      InitializeComponent();
    }

        /// <summary>
        /// Both popups share this handler: the folder popup focuses the folder box, the other the
        /// policy name box.
        /// </summary>
        private void Popup_Opened(object sender, EventArgs e)
        {
            (sender == FolderPopup ? FolderSpec : FileSpec).Focus();
        }
    }
}
