using System;
using System.Windows.Controls;

namespace PolicyEditorModule.Views
{
    /// <summary>
    /// Interaction logic for LicensePageTabView.xaml
    /// </summary>
    public partial class LicensePageTabView : UserControl
    {
        public LicensePageTabView()
        {
            // InitializeComponent builds the controls declared in the paired XAML file.
            InitializeComponent();
        }

        /// <summary>
        /// The serial box is emptied each time the popup opens, so earlier input never reappears.
        /// </summary>
        private void SetSerial_Opened(object sender, EventArgs e)
        {
            tbSerial.Text = string.Empty;
        }
    }
}
