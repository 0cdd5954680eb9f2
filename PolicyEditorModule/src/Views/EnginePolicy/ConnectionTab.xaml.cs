using System;
using System.Windows.Controls;

namespace PolicyEditorModule.Views.EnginePolicy
{
    /// <summary>
    /// Interaction logic for ConnectionTab.xaml
    /// </summary>
    public partial class ConnectionTab : UserControl
    {
        public ConnectionTab()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The secret box is emptied each time the popup opens, so earlier input never reappears.
        /// </summary>
        private void CloudSecret_Opened(object sender, EventArgs e)
        {
            tbSecret.Text = string.Empty;
        }
    }
}
