// Stand-in for Prism 6 (Prism.Wpf), which no registry serves: only the members the tree calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Prism.Regions
{
    /// <summary> Creates the region of one kind of control and keeps the control in step with it. </summary>
    public interface IRegionAdapter
    {
        IRegion Initialize(object regionTarget, string regionName);
    }

    /// <summary>
    /// A region adapter for controls of type <typeparamref name="T"/>: creates the region, ties it to the
    /// control, then attaches the behaviours of <see cref="RegionBehaviorFactory"/>.
    /// </summary>
    public abstract class RegionAdapterBase<T> : IRegionAdapter where T : class
    {
        protected RegionAdapterBase(IRegionBehaviorFactory regionBehaviorFactory)
        {
            RegionBehaviorFactory = regionBehaviorFactory;
        }

        public IRegionBehaviorFactory RegionBehaviorFactory { get; }

        public IRegion Initialize(T regionTarget, string regionName)
        {
            IRegion region = CreateRegion();
            region.Name = regionName;
            if (regionTarget is DependencyObject host)
            {
                if (region is Region hostedRegion) hostedRegion.HostControl = host;
                RegionManager.GetObservableRegion(host).Value = region;
            }

            Adapt(region, regionTarget);
            AttachBehaviors(region, regionTarget);
            AttachDefaultBehaviors(region);
            return region;
        }

        IRegion IRegionAdapter.Initialize(object regionTarget, string regionName) =>
            Initialize(regionTarget as T ?? throw new ArgumentException($"The adapter takes a {typeof(T)}.", nameof(regionTarget)), regionName);

        /// <summary> Attaches behaviours of this kind of control; none by default. </summary>
        protected virtual void AttachBehaviors(IRegion region, T regionTarget)
        {
        }

        /// <summary> Ties the control to the region's views. </summary>
        protected abstract void Adapt(IRegion region, T regionTarget);

        protected abstract IRegion CreateRegion();

        private void AttachDefaultBehaviors(IRegion region)
        {
            foreach (string key in RegionBehaviorFactory)
            {
                IRegionBehavior behavior = RegionBehaviorFactory.CreateFromKey(key);
                behavior.Region = region;
                if (region is Region hostedRegion) hostedRegion.Behaviors[key] = behavior;
                behavior.Attach();
            }
        }
    }

    /// <summary> A ContentControl shows the active view; the first view added becomes active. </summary>
    public class ContentControlRegionAdapter : RegionAdapterBase<ContentControl>
    {
        public ContentControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ContentControl regionTarget)
        {
            if (regionTarget.Content != null)
                throw new InvalidOperationException("The ContentControl of a region must have no content of its own.");

            region.ActiveViews.CollectionChanged += (sender, e) => regionTarget.Content = region.ActiveViews.FirstOrDefault();
            region.Views.CollectionChanged += (sender, e) =>
            {
                if (e.NewItems != null && !region.ActiveViews.Any())
                    region.Activate(e.NewItems[0]);
            };
        }

        protected override IRegion CreateRegion() => new SingleActiveRegion();
    }

    /// <summary> An ItemsControl shows every view of the region, all active. </summary>
    public class ItemsControlRegionAdapter : RegionAdapterBase<ItemsControl>
    {
        public ItemsControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ItemsControl regionTarget)
        {
            if (regionTarget.Items.Count > 0 || regionTarget.ItemsSource != null)
                throw new InvalidOperationException("The ItemsControl of a region must have no items of its own.");

            regionTarget.ItemsSource = region.Views;
        }

        protected override IRegion CreateRegion() => new AllActiveRegion();
    }

    /// <summary>
    /// A Selector (a TabControl, say) lists every view; its selected item is the active view, both ways:
    /// selecting an item activates its view, activating a view selects it.
    /// </summary>
    public class SelectorRegionAdapter : RegionAdapterBase<Selector>
    {
        public SelectorRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, Selector regionTarget)
        {
            if (regionTarget.Items.Count > 0 || regionTarget.ItemsSource != null)
                throw new InvalidOperationException("The Selector of a region must have no items of its own.");

            regionTarget.ItemsSource = region.Views;

            // Set while one side updates the other, so the change does not echo back.
            bool updating = false;
            region.ActiveViews.CollectionChanged += (sender, e) =>
            {
                if (updating) return;
                updating = true;
                try
                {
                    regionTarget.SelectedItem = region.ActiveViews.FirstOrDefault();
                }
                finally
                {
                    updating = false;
                }
            };
            regionTarget.SelectionChanged += (sender, e) =>
            {
                // SelectionChanged bubbles up from selectors inside the views.
                if (updating || e.OriginalSource != regionTarget) return;
                updating = true;
                try
                {
                    foreach (object item in e.RemovedItems)
                    {
                        if (region.ActiveViews.Contains(item)) region.Deactivate(item);
                    }
                    foreach (object item in e.AddedItems)
                    {
                        if (region.Views.Contains(item)) region.Activate(item);
                    }
                }
                finally
                {
                    updating = false;
                }
            };
        }

        protected override IRegion CreateRegion() => new SingleActiveRegion();
    }

    /// <summary> Which region adapter serves which type of control; a control uses the adapter of its nearest mapped base type. </summary>
    public class RegionAdapterMappings
    {
        private readonly Dictionary<Type, IRegionAdapter> _mappings = new Dictionary<Type, IRegionAdapter>();

        public void RegisterMapping(Type controlType, IRegionAdapter adapter)
        {
            if (_mappings.ContainsKey(controlType))
                throw new InvalidOperationException($"{controlType} already has a region adapter.");
            _mappings[controlType] = adapter ?? throw new ArgumentNullException(nameof(adapter));
        }

        public IRegionAdapter GetMapping(Type controlType)
        {
            for (Type type = controlType; type != null; type = type.BaseType)
            {
                if (_mappings.TryGetValue(type, out IRegionAdapter adapter)) return adapter;
            }
            throw new KeyNotFoundException($"No region adapter is registered for {controlType}.");
        }
    }
}
