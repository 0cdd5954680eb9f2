using Prism.Regions;

namespace TransferManager.Infrastructure.Prism
{
    /// <summary>
    /// The registration of a region with the region manager of its nearest scope, a transfer
    /// session's in a transfer's tab. The Prism stand-in's own registration behaviour, which every
    /// region also gets, already registers each region with the nearest region manager, so this
    /// one has nothing left to do.
    /// </summary>
    public class CustomRegionManagerRegistrationBehavior : IRegionBehavior
    {
        public const string BehaviorKey = "CustomRegionManagerRegistration";

        public IRegion Region { get; set; }

        public void Attach()
        {
        }
    }
}
