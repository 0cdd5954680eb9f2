/*
 * Prism module that, when initialized, registers MainPage with the region named ContentRegion; the
 * lambda resolves a MainPage from the container when the region asks for its view.
 */
using AzureRelaySetup.Views;
using Unity;
using Prism.Modularity;
using Prism.Regions;

namespace AzureRelaySetup
{
    public class ContentModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;

        public ContentModule(IUnityContainer container, RegionManager regionManager)
        {
            this.container = container;
            this.regionManager = regionManager;
        }

        public void Initialize()
        {
            regionManager.RegisterViewWithRegion("ContentRegion", () => container.Resolve<MainPage>());
        }
    }
}
