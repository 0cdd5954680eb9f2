// Stand-in for Prism 6 (Prism.Wpf), which no registry serves: only the members the tree calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Windows;
using Prism.Common;

namespace Prism.Regions
{
    /// <summary> The views of a region, or its active ones; it tells when they change. </summary>
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    /// <summary> A named place in the UI that holds views, some of them active (shown). </summary>
    public interface IRegion
    {
        /// <summary> The name the region is known by in its region manager; set once. </summary>
        string Name { get; set; }

        IViewsCollection Views { get; }

        IViewsCollection ActiveViews { get; }

        /// <summary> The region manager the region is registered with, or null. </summary>
        IRegionManager RegionManager { get; set; }

        IRegionNavigationService NavigationService { get; }

        void Add(object view);

        void Remove(object view);

        void Activate(object view);

        void Deactivate(object view);
    }

    internal class ViewsCollection : ReadOnlyObservableCollection<object>, IViewsCollection
    {
        private readonly ObservableCollection<object> _items;

        public ViewsCollection() : this(new ObservableCollection<object>())
        {
        }

        private ViewsCollection(ObservableCollection<object> items) : base(items)
        {
            _items = items;
        }

        internal void AddItem(object item) => _items.Add(item);

        internal bool RemoveItem(object item) => _items.Remove(item);
    }

    /// <summary>
    /// A region whose views are activated one by one. Views and view models that are
    /// <see cref="IActiveAware"/> are told when they become active or inactive.
    /// </summary>
    public class Region : IRegion
    {
        /// <summary> The region each view was added to, so a view not yet in the visual tree still finds its region manager. </summary>
        private static readonly ConditionalWeakTable<object, Region> _hostingRegions = new ConditionalWeakTable<object, Region>();

        private readonly ViewsCollection _views = new ViewsCollection();
        private readonly ViewsCollection _activeViews = new ViewsCollection();
        private string _name;
        private IRegionNavigationService _navigationService;

        /// <summary> The behaviours attached by the adapter, kept for as long as the region lives. </summary>
        internal Dictionary<string, IRegionBehavior> Behaviors { get; } = new Dictionary<string, IRegionBehavior>();

        /// <summary> The control the region was created for. </summary>
        internal DependencyObject HostControl { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != null && _name != value)
                    throw new InvalidOperationException($"The region name is already set to '{_name}'.");
                _name = value;
            }
        }

        public IViewsCollection Views => _views;

        public IViewsCollection ActiveViews => _activeViews;

        public IRegionManager RegionManager { get; set; }

        public IRegionNavigationService NavigationService =>
            _navigationService ?? (_navigationService = new RegionNavigationService(this));

        public virtual void Add(object view)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            if (_views.Contains(view))
                throw new InvalidOperationException($"The view is already in region '{Name}'.");

            _views.AddItem(view);
            _hostingRegions.Remove(view);
            _hostingRegions.Add(view, this);
        }

        public virtual void Remove(object view)
        {
            if (!_views.Contains(view))
                throw new ArgumentException($"The view is not in region '{Name}'.", nameof(view));

            if (_activeViews.RemoveItem(view))
                SetIsActive(view, false);
            _views.RemoveItem(view);
            _hostingRegions.Remove(view);
        }

        public virtual void Activate(object view)
        {
            if (!_views.Contains(view))
                throw new ArgumentException($"The view is not in region '{Name}'.", nameof(view));

            if (!_activeViews.Contains(view))
            {
                _activeViews.AddItem(view);
                SetIsActive(view, true);
            }
        }

        public virtual void Deactivate(object view)
        {
            if (_activeViews.RemoveItem(view))
                SetIsActive(view, false);
        }

        /// <summary> The region the view was added to, or null. </summary>
        internal static Region FindHostingRegion(object view) =>
            _hostingRegions.TryGetValue(view, out Region region) ? region : null;

        private static void SetIsActive(object view, bool isActive) =>
            MvvmHelpers.ViewAndViewModelAction<IActiveAware>(view, activeAware => activeAware.IsActive = isActive);
    }

    /// <summary> A region that shows one view at a time: activating a view deactivates the others. </summary>
    internal class SingleActiveRegion : Region
    {
        public override void Activate(object view)
        {
            foreach (object active in new List<object>(ActiveViews))
            {
                if (!ReferenceEquals(active, view))
                    Deactivate(active);
            }
            base.Activate(view);
        }
    }

    /// <summary> A region whose views are all active from the moment they are added. </summary>
    public class AllActiveRegion : Region
    {
        public override void Add(object view)
        {
            base.Add(view);
            Activate(view);
        }

        public override void Deactivate(object view)
        {
            throw new InvalidOperationException("Views of an AllActiveRegion cannot be deactivated.");
        }
    }
}
