/*
 * Lets a StackPanel host a Prism region by mirroring the region's view collection into the panel's
 * children. Every view in the region is active at once, which suits a panel that shows all of its
 * children stacked together.
 */
using Prism.Regions;
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace TransferManager
{
    public class StackPanelRegionAdapter : RegionAdapterBase<StackPanel>
    {
        #region Constructor

        public StackPanelRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }
        #endregion

        #region RegionAdapterBase<StackPanel> Overrides
        /// <summary>
        /// Handle how to parse the change for the region
        /// </summary>
        /// <param name="region">instance of the Region</param>
        /// <param name="regionTarget">instance of the control attached</param>
        protected override void Adapt(IRegion region, StackPanel regionTarget)
        {
            // Only Add and Remove are mirrored; Replace, Move and Reset changes leave the panel
            // unchanged, and each item must be a FrameworkElement or the foreach cast throws.
            region.Views.CollectionChanged += delegate (object sender, NotifyCollectionChangedEventArgs e)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        foreach (FrameworkElement item in e.NewItems)
                        {
                            regionTarget.Children.Add(item);
                        }
                        break;

                    case NotifyCollectionChangedAction.Remove:
                        foreach (FrameworkElement item in e.OldItems)
                        {
                            regionTarget.Children.Remove(item);
                        }
                        break;
                }
            };
        }

        /// <summary>
        /// Create new instance of Region
        /// </summary>
        /// <returns>Instance of Region</returns>
        protected override IRegion CreateRegion()
        {
            // AllActiveRegion keeps every added view active, so the panel has no inactive views to
            // hide.
            return new AllActiveRegion();
        }
        #endregion
    }
}
