// Stand-in for Prism 6 (Prism.Wpf), which no registry serves: only the members the tree calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using CommonServiceLocator;

namespace Prism.Regions
{
    /// <summary> Adds a piece of behaviour to a region once its adapter has created it. </summary>
    public interface IRegionBehavior
    {
        IRegion Region { get; set; }

        void Attach();
    }

    /// <summary> The behaviours, by key, that every new region gets, built from the container. </summary>
    public interface IRegionBehaviorFactory : IEnumerable<string>
    {
        /// <summary> Adds the behaviour type under the key, unless the key already has one. </summary>
        void AddIfMissing(string behaviorKey, Type behaviorType);

        IRegionBehavior CreateFromKey(string key);
    }

    internal class RegionBehaviorFactory : IRegionBehaviorFactory
    {
        private readonly IServiceLocator _serviceLocator;
        private readonly List<KeyValuePair<string, Type>> _behaviors = new List<KeyValuePair<string, Type>>();

        public RegionBehaviorFactory(IServiceLocator serviceLocator)
        {
            _serviceLocator = serviceLocator;
        }

        public void AddIfMissing(string behaviorKey, Type behaviorType)
        {
            if (!typeof(IRegionBehavior).IsAssignableFrom(behaviorType))
                throw new ArgumentException($"{behaviorType} is not an IRegionBehavior.", nameof(behaviorType));
            if (!_behaviors.Any(b => b.Key == behaviorKey))
                _behaviors.Add(new KeyValuePair<string, Type>(behaviorKey, behaviorType));
        }

        public IRegionBehavior CreateFromKey(string key) =>
            (IRegionBehavior)_serviceLocator.GetInstance(_behaviors.First(b => b.Key == key).Value);

        public IEnumerator<string> GetEnumerator() => _behaviors.Select(b => b.Key).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary> The view factories registered for region names, by RegisterViewWithRegion. </summary>
    internal class RegionViewRegistry
    {
        public static RegionViewRegistry Instance { get; } = new RegionViewRegistry();

        private readonly List<KeyValuePair<string, Func<object>>> _contents = new List<KeyValuePair<string, Func<object>>>();
        private readonly List<WeakReference> _listeners = new List<WeakReference>();

        public void RegisterViewWithRegion(string regionName, Func<object> getContentDelegate)
        {
            List<AutoPopulateRegionBehavior> listeners;
            lock (_contents)
            {
                _contents.Add(new KeyValuePair<string, Func<object>>(regionName, getContentDelegate));
                _listeners.RemoveAll(w => !w.IsAlive);
                listeners = _listeners.Select(w => w.Target).OfType<AutoPopulateRegionBehavior>().ToList();
            }
            foreach (AutoPopulateRegionBehavior listener in listeners.Where(l => l.Region.Name == regionName))
            {
                listener.AddView(getContentDelegate());
            }
        }

        /// <summary> The factories registered so far for the region; the behaviour hears of later ones. </summary>
        public List<Func<object>> Listen(AutoPopulateRegionBehavior listener)
        {
            lock (_contents)
            {
                _listeners.Add(new WeakReference(listener));
                return _contents.Where(c => c.Key == listener.Region.Name).Select(c => c.Value).ToList();
            }
        }
    }

    /// <summary> Fills a new region with the views registered for its name, and later with those registered after. </summary>
    internal class AutoPopulateRegionBehavior : IRegionBehavior
    {
        public const string BehaviorKey = "AutoPopulate";

        public IRegion Region { get; set; }

        public void Attach()
        {
            foreach (Func<object> getContent in RegionViewRegistry.Instance.Listen(this))
            {
                AddView(getContent());
            }
        }

        public void AddView(object view)
        {
            if (!Region.Views.Contains(view)) Region.Add(view);
        }
    }

    /// <summary>
    /// Registers a new region with the region manager of its control: the nearest one up the logical or
    /// visual tree, or, for a view not yet in the tree, the one of the region the view was added to. Until
    /// one is found it tries again on each region-manager pass and when the control loads.
    /// </summary>
    internal class RegionManagerRegistrationBehavior : IRegionBehavior, IRegionUpdateListener
    {
        public const string BehaviorKey = "RegionManagerRegistration";

        public IRegion Region { get; set; }

        private DependencyObject HostControl => (Region as Region)?.HostControl;

        public void Attach()
        {
            if (HostControl == null || TryRegister()) return;

            RegionManager.AddUpdateListener(this);
            if (HostControl is FrameworkElement element) element.Loaded += OnLoaded;
        }

        void IRegionUpdateListener.OnUpdatingRegions()
        {
            if (HostControl.CheckAccess()) TryRegister();
        }

        private void OnLoaded(object sender, RoutedEventArgs e) => TryRegister();

        private bool TryRegister()
        {
            if (Region.RegionManager == null)
            {
                IRegionManager regionManager = FindRegionManager(HostControl);
                if (regionManager == null) return false;
                regionManager.Regions.Add(Region);
            }

            RegionManager.RemoveUpdateListener(this);
            if (HostControl is FrameworkElement element) element.Loaded -= OnLoaded;
            return true;
        }

        private static IRegionManager FindRegionManager(DependencyObject element)
        {
            while (element != null)
            {
                IRegionManager regionManager = RegionManager.GetRegionManager(element);
                if (regionManager != null) return regionManager;

                DependencyObject parent = LogicalTreeHelper.GetParent(element);
                if (parent == null && (element is Visual || element is Visual3D))
                    parent = VisualTreeHelper.GetParent(element);
                if (parent == null)
                    return Prism.Regions.Region.FindHostingRegion(element)?.RegionManager;
                element = parent;
            }
            return null;
        }
    }
}
