using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;


namespace PolicyEditorModule.Views
{
    /// <summary>
    /// A ListView that exposes its selected items through a bindable SelectedValues property and
    /// sorts rows when a column header is clicked.
    /// </summary>
    public class MultiSelectListView : ListView
    {
        public MultiSelectListView()
        {
            SelectionChanged += MultiSelectListView_SelectionChanged;
            Loaded += MultiSelectListView_Loaded;
            // Header clicks bubble up as ButtonBase.Click, so one handler on the list catches
            // every column header, and any other button inside it too.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ColumnHeader_Clicked));
            ((INotifyCollectionChanged)Items).CollectionChanged += MultiSelectListView_CollectionChanged;
            // ListView raises no event when ItemsSource is replaced, so this descriptor hook is
            // needed to clear the sort arrow at that point.
            TypeDescriptor.GetProperties(this)["ItemsSource"].AddValueChanged(this, ListView_ItemsSourceChanged);
        }

        public static readonly DependencyProperty SelectedValuesProperty 
            = DependencyProperty.Register("SelectedValues", typeof(IList), typeof(MultiSelectListView), new PropertyMetadata(null));
        
        public IList SelectedValues
        {
            get { return (IList)GetValue(SelectedValuesProperty); }
            set { SetValue(SelectedValuesProperty, value); }
        }

        private void MultiSelectListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // After every selection change, SelectedValues is set to a copy of SelectedItems: a new
            // instance each time, so a bound view model's setter runs on every change.
            SetValue(SelectedValuesProperty, new ArrayList(SelectedItems));
        }

        private GridViewColumnHeader _lastHeaderClicked;
        private SortAdorner _CurAdorner = null;

        private void ColumnHeader_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                var headerClicked = (GridViewColumnHeader)e.OriginalSource;

                // Only columns whose DisplayMemberBinding is a Binding can be sorted. Other
                // columns, and clicks on buttons that are not headers, throw here and the click is
                // ignored by the catch.
                var columnBinding = ((Binding)headerClicked.Column.DisplayMemberBinding).Path.Path;

                // A second click on a header sorted ascending switches it to descending. Any other
                // click sorts ascending.
                var direction = ListSortDirection.Ascending;
                if (_lastHeaderClicked == headerClicked && _CurAdorner?.Direction == ListSortDirection.Ascending)
                    direction = ListSortDirection.Descending;

                // The previous arrow is removed before the new one is added, so at most one header
                // shows an arrow.
                if (_lastHeaderClicked != null)
                    AdornerLayer.GetAdornerLayer(_lastHeaderClicked).Remove(_CurAdorner);

                Sort(columnBinding, direction);

                _lastHeaderClicked = headerClicked;
                _CurAdorner = new SortAdorner(headerClicked, direction);
                AdornerLayer.GetAdornerLayer(headerClicked).Add(_CurAdorner);
            }
            catch (Exception)
            {
            }
        }

        private bool _AutoResizeColumns = true;

        private void MultiSelectListView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // After the user drags a column divider once, columns are never resized automatically
            // again for this control.
            if (!_AutoResizeColumns)
                return;
            try
            {
                // Every column ends up with Auto width (NaN). Columns that were already Auto are
                // first fixed at their ActualWidth, so that setting NaN again is a real change and
                // makes WPF measure them again for the new rows.
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    GridView gridView = View as GridView;

                    foreach (GridViewColumn column in gridView.Columns)
                    {
                        if (double.IsNaN(column.Width))
                        {
                            column.Width = column.ActualWidth;
                        }
                        column.Width = double.NaN;
                    }
                }
            }
            catch
            {
            }
        }

        private void MultiSelectListView_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as ListView).AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(ListViewHeader_DragCompleted), true);
            // The view models count SelectedValues in their Edit and Remove rules, so it is set
            // (empty if nothing is selected) before any command can run.
            SetValue(SelectedValuesProperty, new ArrayList(SelectedItems));
        }

        private void ListView_ItemsSourceChanged(object sender, EventArgs e)
        {
            if (_lastHeaderClicked != null)
                AdornerLayer.GetAdornerLayer(_lastHeaderClicked).Remove(_CurAdorner);
        }

        private void ListViewHeader_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            _AutoResizeColumns = false;
        }
        #region Private

        private void Sort(string columnBinding, ListSortDirection direction)
        {
            // Sorting uses the default view of ItemsSource when one is bound, otherwise of Items.
            // The old sort is cleared first, so only one sort key is ever active.
            var dataView = CollectionViewSource.GetDefaultView(ItemsSource ?? Items);

            dataView.SortDescriptions.Clear();
            var sortDescription = new SortDescription(columnBinding, direction);
            dataView.SortDescriptions.Add(sortDescription);
            dataView.Refresh();
        }
    }
    #endregion
}
