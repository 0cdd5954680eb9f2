/*
 * Builds the main window and cancels every Closing event on it, so the window stays open when a
 * close is requested through it.
 */
using PolicyManager.Properties;
using System.ComponentModel;
using System.Management;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;

namespace PolicyManager.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }
    }
}
