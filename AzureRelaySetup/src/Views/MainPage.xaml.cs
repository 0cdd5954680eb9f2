/*
 * Code-behind for the content page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace AzureRelaySetup.Views
{
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
