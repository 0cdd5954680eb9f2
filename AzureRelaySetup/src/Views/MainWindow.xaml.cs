/*
 * Code-behind for the shell window; it only loads its XAML.
 */
using System.Windows;

namespace AzureRelaySetup.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
