/*
 * Code-behind for the computer list. It sizes the grid columns to the view width. It also makes
 * the filter combo box show a grey "Filter..." placeholder in its first item while the list is
 * closed with nothing else chosen, and show that item's own text while the list is open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Elretra.Tools.Helpers;
using TransferManager.Computers.ViewModels;

namespace TransferManager.Computers.Views
{
    /// <summary>
    /// Interaction logic for ComputerListView.xaml
    /// </summary>
    public partial class ComputerListView : UserControl
    {
        private object _filterItem0;

        public ComputerListView()
        {
            InitializeComponent();
            // Keeps the first item's XAML content so it can be put back each time the list opens.
            if (cbFilter.Items[0] is ComboBoxItem item)
            {
                _filterItem0 = item.Content;
            }
            // Applies the closed placeholder once at construction, before any user interaction.
            CbFilter_DropDownClosed(cbFilter, null);

            Loaded += View_Loaded;
            SizeChanged += ComputerListView_SizeChanged;
        }

        private void ComputerListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var lv = lvUsers;
            var gridView = lv.View as GridView;
            // For example, a 456-wide list leaves 400, giving columns of 160 and 240 beside the
            // two fixed 28-wide columns.
            var workingWidth = lv.ActualWidth - 56; // take into account vertical scrollbar
            var col1 = 0.4;
            var col2 = 0.6;
            // Any exception, such as a missing GridView or fewer than four columns, is ignored.
            try
            {
                gridView.Columns[0].Width = 28;
                gridView.Columns[1].Width = workingWidth * col1;
                gridView.Columns[2].Width = workingWidth * col2;
                gridView.Columns[3].Width = 28;
            }
            catch (System.Exception) { }
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void OnCbDropDownOpened(object sender, object noneText)
        {
            if (sender is ComboBox cb)
            {
                cb.Items[0] = noneText;
                cb.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        private void OnCbDropDownClosed(object sender, object item0Text)
        {
            if (sender is ComboBox cb)
            {
                // A SelectedIndex of 0 or -1 means no real filter was chosen, so the placeholder
                // is restored and selected again.
                if (cb.SelectedIndex < 1)
                {
                    cb.Items[0] = item0Text;
                    cb.SelectedIndex = 0;
                    cb.Foreground = new SolidColorBrush(Color.FromRgb(95, 95, 95));
                }
            }
        }

        private void CbFilter_DropDownOpened(object sender, EventArgs e)
        {
            OnCbDropDownOpened(sender, _filterItem0);
        }

        private void CbFilter_DropDownClosed(object sender, EventArgs e)
        {
            OnCbDropDownClosed(sender, "Filter...");
        }
    }
}
