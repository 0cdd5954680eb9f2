/*
 * Closes a tab hosted in a Prism region when a button inside the tab fires its trigger. The action
 * walks up the visual tree from the clicked element to the enclosing TabItem and TabControl, finds
 * the region attached to that TabControl and removes the tab's content view from it. Before
 * removal the view and its data context may veto through IConfirmNavigationRequest. If removal is
 * allowed, both receive OnNavigatedFrom, as on a navigation away.
 */
using Prism.Common;
using Prism.Regions;
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace TransferManager
{
    public class CloseTabAction : TriggerAction<Button>
    {
        protected override void Invoke(object parameter)
        {
            // Any missing link, such as a parameter that is not routed event args or a button
            // outside a tab, makes the action do nothing.
            if (!(parameter is RoutedEventArgs args)) return;
            TabItem tabItem = FindParent<TabItem>(args.OriginalSource as DependencyObject);
            if (tabItem == null) return;
            TabControl tabControl = FindParent<TabControl>(tabItem);
            if (tabControl == null) return;
            IRegion _Region = RegionManager.GetObservableRegion(tabControl).Value;
            if (_Region == null) return;
            RemoveItemFromRegion(tabItem.Content, _Region);
        }

        /// <summary>
        /// Returns the nearest parent of the calling object with designated type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="child"></param>
        /// <returns></returns>
        static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = System.Windows.Media.VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            T parent = parentObject as T;

            // Returns the nearest ancestor of type T, never the child itself; the search ends with
            // null at the root of the visual tree.
            if (parent != null) return parent;

            // this time T must be passed in explicitely, since the 
            // type of parentObject is unknown at compile time
            return FindParent<T>(parentObject);
        }

        private void InvokeOnNavigatedFrom(object item, NavigationContext navigationContext)
        {
            MvvmHelpers.ViewAndViewModelAction<INavigationAware>(item, ina => ina.OnNavigatedFrom(navigationContext));
        }

        /// <summary>
        /// The view is asked first and then, only if it allowed removal, its DataContext. A
        /// callback only counts if it runs before ConfirmNavigationRequest returns, and an object
        /// that never calls back leaves removal allowed.
        /// </summary>
        private bool CanRemove(object item, NavigationContext navigationContext)
        {
            bool canRemove = true;

            if (item is IConfirmNavigationRequest request)
            {
                request.ConfirmNavigationRequest(navigationContext, result => { canRemove = result; });
            }

            if (canRemove)
            {
                if (item is FrameworkElement frameworkElement)
                {
                    if (frameworkElement.DataContext is IConfirmNavigationRequest confirmNavigationRequest)
                    {
                        confirmNavigationRequest.ConfirmNavigationRequest(navigationContext, result => { canRemove = result; });
                    }
                }
            }

            return canRemove;
        }

        private void RemoveItemFromRegion(object item, IRegion region)
        {
            // Content that is not among the region's views is left alone.
            if (region.Views.Contains(item))
            {
                // The context carries the region's navigation service and no URI, because this
                // removal is not a URI navigation.
                var navigationContext = new NavigationContext(region.NavigationService, null);

                if (this.CanRemove(item, navigationContext))
                {
                    this.InvokeOnNavigatedFrom(item, navigationContext);
                    region.Remove(item);
                }
            }

        }
    }
}
