/*
 * Code-behind for the history list view that lets the first entry of the sort and filter combo
 * boxes act as a placeholder title. While the list is closed with nothing beyond the first entry
 * selected, that entry shows grey title text. Opening the list restores the entry's original
 * content in black, so it can be chosen as the no-sort or no-filter option.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using TransferManager.Transfers.Properties;
using TransferManager.Transfers.ViewModels;

namespace TransferManager.Transfers.Views
{
    /// <summary>
    /// Interaction logic for PriorTransferListView.xaml
    /// </summary>
    public partial class PriorTransferListView : UserControl
    {
        /// <summary>
        /// Original content of each combo's first ComboBoxItem, captured once so it can be put back
        /// each time the list opens; it stays null if the first item is not a ComboBoxItem.
        /// </summary>
        private object _sortItem0, _filterItem0;
        public PriorTransferListView()
        {
            InitializeComponent();

            if (cbSort.Items[0] is ComboBoxItem sortItem)
            {
                _sortItem0 = sortItem.Content;
            }
            // Called directly so the placeholder appears before the user ever opens the list.
            CbSort_DropDownClosed(cbSort, null);

            if (cbFilter.Items[0] is ComboBoxItem filterItem)
            {
                _filterItem0 = filterItem.Content;
            }
            CbFilter_DropDownClosed(cbFilter, null);
        }

        private void OnCbDropDownOpened(object sender, object noneText)
        {
            if (sender is ComboBox combo)
            {
                combo.Items[0] = noneText;
                combo.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        private void OnCbDropDownClosed(object sender, object item0Text)
        {
            if (sender is ComboBox combo)
            {
                // default text on item0
                if (combo.SelectedIndex < 1)
                {
                    // An index of 0, or -1 with nothing selected, counts as no choice: item 0 is
                    // replaced by the title and selected again.
                    combo.Items[0] = item0Text;
                    combo.SelectedIndex = 0;
                    combo.Foreground = new SolidColorBrush(Color.FromRgb(0x5f, 0x5f, 0x5f));
                }
            }
        }

        private void CbSort_DropDownOpened(object sender, EventArgs e)
        {
            OnCbDropDownOpened(sender, _sortItem0);
        }

        private void CbSort_DropDownClosed(object sender, EventArgs e)
        {
            OnCbDropDownClosed(sender, Properties.Resources.sortTitle);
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
