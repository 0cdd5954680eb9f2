// Stand-in for Prism 6 (Prism.Wpf), which no registry serves: only the members the tree calls.
using System.Windows;

namespace Prism.Regions.Behaviors
{
    /// <summary>
    /// Creates the region of a control named by <c>RegionManager.RegionName</c> once the control is complete:
    /// when it loads or on the next region-manager pass (a region lookup, or a region manager set on the shell),
    /// whichever comes first. The region manager builds one from the container for each such control.
    /// </summary>
    public class DelayedRegionCreationBehavior : IRegionUpdateListener
    {
        /// <summary> Keeps the behaviour alive for as long as its control. </summary>
        private static readonly DependencyProperty BehaviorProperty = DependencyProperty.RegisterAttached(
            "DelayedRegionCreationBehavior", typeof(DelayedRegionCreationBehavior), typeof(DelayedRegionCreationBehavior));

        private readonly RegionAdapterMappings _regionAdapterMappings;
        private bool _regionCreated;

        public DelayedRegionCreationBehavior(RegionAdapterMappings regionAdapterMappings)
        {
            _regionAdapterMappings = regionAdapterMappings;
        }

        /// <summary> The control that hosts the region. </summary>
        public DependencyObject TargetElement { get; set; }

        public void Attach()
        {
            TargetElement.SetValue(BehaviorProperty, this);
            RegionManager.AddUpdateListener(this);
            if (TargetElement is FrameworkElement element) element.Loaded += OnLoaded;
        }

        public void Detach()
        {
            RegionManager.RemoveUpdateListener(this);
            if (TargetElement is FrameworkElement element) element.Loaded -= OnLoaded;
            TargetElement.ClearValue(BehaviorProperty);
        }

        /// <summary> Creates the region through the adapter mapped to the control's type. </summary>
        protected virtual IRegion CreateRegion(DependencyObject targetElement, string regionName)
        {
            IRegionAdapter regionAdapter = _regionAdapterMappings.GetMapping(targetElement.GetType());
            return regionAdapter.Initialize(targetElement, regionName);
        }

        void IRegionUpdateListener.OnUpdatingRegions()
        {
            if (TargetElement.CheckAccess()) TryCreateRegion();
        }

        private void OnLoaded(object sender, RoutedEventArgs e) => TryCreateRegion();

        private void TryCreateRegion()
        {
            string regionName = RegionManager.GetRegionName(TargetElement);
            if (_regionCreated || regionName == null) return;

            // Set first: creating the region fills it with views, which may start another pass.
            _regionCreated = true;
            Detach();
            CreateRegion(TargetElement, regionName);
        }
    }
}
