using System;
using System.Windows.Controls;

namespace PolicyEditorModule.Views
{
    /// <summary>
    /// Interaction logic for SelectImagePageTabView.xaml
    /// </summary>
    public partial class SelectImagePageTabView : UserControl
    {
        public SelectImagePageTabView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keyboard focus moves into VirtualPath every time the popup opens, ready for typing.
        /// </summary>
        private void Popup_Opened(object sender, EventArgs e)
        {
            VirtualPath.Focus();
        }
    }
}
