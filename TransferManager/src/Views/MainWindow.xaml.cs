/*
 * Main window that takes its view model from the container, fills the work area on small screens,
 * cancels close requests and keeps the grid splitter from shrinking the first column below 200.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Unity;
using TransferManager.ViewModels;

namespace TransferManager.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        double savedFirstColumnWidth;
        double savedSecondColumnWidth;

        public MainWindow(IUnityContainer container)
        {
            InitializeComponent();
            DataContext = container.Resolve<MainWindowViewModel>();

            // On screens 1024 pixels wide or less, the window is maximized and cannot be sized
            // smaller than the work area.
            if (SystemParameters.PrimaryScreenWidth <= 1024)
            {
                MinHeight = SystemParameters.WorkArea.Height;
                MinWidth = SystemParameters.WorkArea.Width;
                WindowState = WindowState.Maximized;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }

        private void gridSplitter_DragStarted(object sender, DragStartedEventArgs e)
        {
            savedFirstColumnWidth = firstColumn.ActualWidth;
            savedSecondColumnWidth = secondColumn.ActualWidth;
        }

        /// <summary>
        /// The new first width is the width at drag start plus the horizontal drag, floored at 200;
        /// for example, 350 dragged by -200 gives 150, which is raised to 200. The second column
        /// keeps its start width while the configure-transfer or detail region is shown; otherwise
        /// it collapses to 0.
        /// </summary>
        private void gridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            double dxFirst = e.HorizontalChange;
            double newSize = savedFirstColumnWidth + dxFirst;
            const double minSize = 200;
            if (newSize < minSize)
            {
                newSize = minSize;
            }
            ((MainWindowViewModel)DataContext).FirstWidth = new GridLength(newSize);

            if (((MainWindowViewModel)DataContext).ShowConfigureTransferRegion || ((MainWindowViewModel)DataContext).ShowPcmDetailRegion)
            {
                ((MainWindowViewModel)DataContext).SecondWidth = new GridLength(savedSecondColumnWidth);
                return;
            }
            ((MainWindowViewModel)DataContext).SecondWidth = new GridLength(0);
        }
    }
}
