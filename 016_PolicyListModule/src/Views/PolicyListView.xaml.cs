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
        /// Both popups share this handler, so opening the folder popup also moves focus to the
        /// policy name box, not the folder box.
        /// </summary>
        private void Popup_Opened(object sender, EventArgs e)
        {
            FileSpec.Focus();
        }
    }
}
