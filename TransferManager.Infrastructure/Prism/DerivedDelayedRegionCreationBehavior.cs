using System.Windows;
using System.Windows.Media;
using Prism.Regions;
using Prism.Regions.Behaviors;
using Unity;

namespace TransferManager.Infrastructure.Prism
{
    /// <summary>
    /// Creates a region with the region adapters of the container of the nearest region manager
    /// above its control, so that a region inside a transfer session's view is built from that
    /// session's container.
    /// </summary>
    public class DerivedDelayedRegionCreationBehavior : DelayedRegionCreationBehavior
    {
        public DerivedDelayedRegionCreationBehavior(RegionAdapterMappings regionAdapterMappings) : base(regionAdapterMappings)
        {
        }

        protected override IRegion CreateRegion(DependencyObject targetElement, string regionName)
        {
            var container = RegionManagerToContainerMap.Current?.GetContainer(FindRegionManager(targetElement));
            if (container == null)
            {
                return base.CreateRegion(targetElement, regionName);
            }
            return container.Resolve<RegionAdapterMappings>().GetMapping(targetElement.GetType()).Initialize(targetElement, regionName);
        }

        private static IRegionManager FindRegionManager(DependencyObject element)
        {
            while (element != null)
            {
                var regionManager = RegionManager.GetRegionManager(element);
                if (regionManager != null)
                {
                    return regionManager;
                }
                element = LogicalTreeHelper.GetParent(element) ?? (element is Visual ? VisualTreeHelper.GetParent(element) : null);
            }
            return null;
        }
    }
}
