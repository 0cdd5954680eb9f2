// Stand-in for Prism 6 (Prism.Wpf), which no registry serves: only the members the tree calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using CommonServiceLocator;
using Prism.Common;
using Prism.Regions.Behaviors;

namespace Prism.Regions
{
    /// <summary> Keeps the regions of one scope (the shell, or a nested UI) and navigates in them. </summary>
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        /// <summary> Navigates the region to the view named <paramref name="source"/>; nothing happens while the region does not exist. </summary>
        void RequestNavigate(string regionName, string source);

        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);
    }

    /// <summary> The regions of a region manager, by name. </summary>
    public interface IRegionCollection : IEnumerable<IRegion>
    {
        /// <summary> The region of that name; throws KeyNotFoundException when there is none. </summary>
        IRegion this[string regionName] { get; }

        /// <summary> Registers the region under its name, which must be new. </summary>
        void Add(IRegion region);

        bool Remove(string regionName);

        bool ContainsRegionWithName(string regionName);
    }

    /// <summary> Something that waits for a region-manager pass: creating a region, or registering it. </summary>
    internal interface IRegionUpdateListener
    {
        void OnUpdatingRegions();
    }

    /// <summary>
    /// The region manager, and the attached properties that make a control a region
    /// (<c>prism:RegionManager.RegionName</c>) and give a part of the UI its region manager.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(OnRegionManagerChanged));

        private static readonly DependencyProperty ObservableRegionProperty = DependencyProperty.RegisterAttached(
            "ObservableRegion", typeof(ObservableObject<IRegion>), typeof(RegionManager));

        /// <summary> Weak references to the listeners, so a control that never gets its region is not kept alive. </summary>
        private static readonly List<WeakReference> _updateListeners = new List<WeakReference>();

        public RegionManager()
        {
            Regions = new RegionCollection(this);
        }

        public IRegionCollection Regions { get; }

        public static void SetRegionName(DependencyObject regionTarget, string regionName) => regionTarget.SetValue(RegionNameProperty, regionName);

        public static string GetRegionName(DependencyObject regionTarget) => (string)regionTarget.GetValue(RegionNameProperty);

        /// <summary> Gives the element and the regions below it this region manager. </summary>
        public static void SetRegionManager(DependencyObject target, IRegionManager value) => target.SetValue(RegionManagerProperty, value);

        public static IRegionManager GetRegionManager(DependencyObject target) => (IRegionManager)target.GetValue(RegionManagerProperty);

        /// <summary> The holder of the region created for the control; its Value is null until (unless) one is. </summary>
        public static ObservableObject<IRegion> GetObservableRegion(DependencyObject view)
        {
            var observableRegion = (ObservableObject<IRegion>)view.GetValue(ObservableRegionProperty);
            if (observableRegion == null)
            {
                observableRegion = new ObservableObject<IRegion>();
                view.SetValue(ObservableRegionProperty, observableRegion);
            }
            return observableRegion;
        }

        public void RequestNavigate(string regionName, string source) => RequestNavigate(regionName, source, null);

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
        {
            if (!Regions.ContainsRegionWithName(regionName))
            {
                Trace.TraceWarning($"Navigation to '{source}' skipped: there is no region '{regionName}'.");
                return;
            }
            Regions[regionName].NavigationService.RequestNavigate(new Uri(source, UriKind.RelativeOrAbsolute), navigationParameters);
        }

        /// <summary> Lets every waiting control create its region and every new region find its region manager. </summary>
        internal static void UpdateRegions()
        {
            List<IRegionUpdateListener> listeners;
            lock (_updateListeners)
            {
                _updateListeners.RemoveAll(w => !w.IsAlive);
                listeners = _updateListeners.Select(w => w.Target).OfType<IRegionUpdateListener>().ToList();
            }
            foreach (IRegionUpdateListener listener in listeners)
            {
                listener.OnUpdatingRegions();
            }
        }

        internal static void AddUpdateListener(IRegionUpdateListener listener)
        {
            lock (_updateListeners)
            {
                _updateListeners.Add(new WeakReference(listener));
            }
        }

        internal static void RemoveUpdateListener(IRegionUpdateListener listener)
        {
            lock (_updateListeners)
            {
                _updateListeners.RemoveAll(w => !w.IsAlive || ReferenceEquals(w.Target, listener));
            }
        }

        /// <summary> A control named as a region gets a region-creation behaviour from the container, which creates the region once it can. </summary>
        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(d) || !ServiceLocator.IsLocationProviderSet) return;

            var regionCreationBehavior = ServiceLocator.Current.GetInstance<DelayedRegionCreationBehavior>();
            regionCreationBehavior.TargetElement = d;
            regionCreationBehavior.Attach();
        }

        /// <summary> Regions below an element that just got a region manager can register now. </summary>
        private static void OnRegionManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null) UpdateRegions();
        }

        private class RegionCollection : IRegionCollection
        {
            private readonly IRegionManager _regionManager;
            private readonly List<IRegion> _regions = new List<IRegion>();

            public RegionCollection(IRegionManager regionManager)
            {
                _regionManager = regionManager;
            }

            public IRegion this[string regionName]
            {
                get
                {
                    UpdateRegions();
                    return Find(regionName) ?? throw new KeyNotFoundException($"The region manager does not contain the region '{regionName}'.");
                }
            }

            public void Add(IRegion region)
            {
                if (region.Name == null) throw new InvalidOperationException("A region without a name cannot be registered.");
                lock (_regions)
                {
                    if (Find(region.Name) != null)
                        throw new ArgumentException($"A region named '{region.Name}' is already registered.", nameof(region));
                    _regions.Add(region);
                }
                region.RegionManager = _regionManager;
            }

            public bool Remove(string regionName)
            {
                IRegion region;
                lock (_regions)
                {
                    region = Find(regionName);
                    if (region == null) return false;
                    _regions.Remove(region);
                }
                region.RegionManager = null;
                return true;
            }

            public bool ContainsRegionWithName(string regionName)
            {
                UpdateRegions();
                return Find(regionName) != null;
            }

            public IEnumerator<IRegion> GetEnumerator()
            {
                lock (_regions)
                {
                    return _regions.ToList().GetEnumerator();
                }
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            private IRegion Find(string regionName)
            {
                lock (_regions)
                {
                    return _regions.FirstOrDefault(r => r.Name == regionName);
                }
            }
        }
    }

    public static class RegionManagerExtensions
    {
        /// <summary>
        /// Registers a view factory for every region of that name: regions that exist get the view now, regions
        /// created later get it then. Which region manager it is called on does not matter.
        /// </summary>
        public static IRegionManager RegisterViewWithRegion(this IRegionManager regionManager, string regionName, Func<object> getContentDelegate)
        {
            RegionViewRegistry.Instance.RegisterViewWithRegion(regionName, getContentDelegate);
            return regionManager;
        }
    }
}
