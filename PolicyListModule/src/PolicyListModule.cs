/*
 * Registers the policy list view with its Prism region and offers a way to announce a chosen
 * policy file to other modules. Its container, region manager and event aggregator all come in
 * through the constructor. Initialize does the region registration.
 */
using Prism.Commands;
using Unity;
using Prism.Events;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using System.Security.Cryptography.X509Certificates;
using TransferManager.Infrastructure;
using PolicyListModule.ViewModels;
using PolicyListModule.Views;


namespace PolicyListModule
{
    public class PolicyListModule : IModule
    {

        private readonly IUnityContainer _container;
        private readonly RegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;

        public PolicyListModule(IUnityContainer container, RegionManager regionManager, IEventAggregator eventAggregator)
        {
            _container = container;
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
        }
        public void Initialize()
        {
            _regionManager.RegisterViewWithRegion(RegionNames.PolicyListRegion, () => _container.Resolve<PolicyListView>());
          }

        public void OpenFile(string Filename)
        {
            // The name is wrapped in a PolicyFileName and published as FilePicked, the same event
            // the view model raises when a file is chosen.
            _eventAggregator.GetEvent<TransferManager.Infrastructure.UiEvents.FilePicked>().Publish(new PolicyFileName(Filename));
        }
    }


}
