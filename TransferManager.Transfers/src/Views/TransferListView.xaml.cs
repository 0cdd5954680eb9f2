/*
 * Code-behind for the transfer list view that turns the first item of its sort and filter combo
 * boxes into a grey placeholder title whenever the list closes with nothing past that item
 * selected. When the list opens, the item's original content comes back in black. The original
 * contents are captured in the constructor before the first placeholder swap.
 */
using TransferManager.Transfers.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

using Elretra.Tools.Helpers;
using TransferManager.Transfers.Properties;
using System.Windows.Media;

namespace TransferManager.Transfers.Views
{
    /// <summary>
    /// Interaction logic for TransferListView.xaml
    /// </summary>
    public partial class TransferListView : UserControl
    {
        /// <summary>
        /// Hold the first items' original content, read only when item 0 is a ComboBoxItem at
        /// construction.
        /// </summary>
        private object _sortItem0, _filterItem0;
        public TransferListView()
        {
            InitializeComponent();

            if (cbSort.Items[0] is ComboBoxItem sortItem)
            {
                _sortItem0 = sortItem.Content;
            }
            CbSort_DropDownClosed(cbSort, null);

            if (cbFilter.Items[0] is ComboBoxItem filterItem)
            {
                _filterItem0 = filterItem.Content;
            }
            CbFilter_DropDownClosed(cbFilter, null);
        }

        private void OnCbDropDownOpened(object sender, object noneText)
        {
            if(sender is ComboBox combo)
            {
                // Item 0 is overwritten rather than inserted, so the item count and every other
                // index stay the same while the title and the real option swap.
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
                    // Reselecting 0 after the swap shows the title; -1, with nothing selected,
                    // also ends up here and becomes 0.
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
            OnCbDropDownClosed(sender, Properties.Resources.Filter);
        }
    }
}
