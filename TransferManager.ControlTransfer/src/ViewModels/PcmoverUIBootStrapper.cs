/*
 * Gives one transfer its own child Unity container and region manager, and hosts that transfer's
 * shell view in the PcmoverUiRegion of the parent container's region manager. The base
 * bootstrapper calls the overrides. ConfigureContainer registers the region manager and a numbered
 * trace log, then passes the container once to the caller's callback. CreateShell builds the view
 * and captures its view model, which InitializeShell places in the parent region.
 * InitializeModules has the parent's wizard module initialize against the child container.
 * RemoveShell takes the view out of the region and drops the container mapping.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using TransferManager.ControlTransfer.Properties;
using TransferManager.ControlTransfer.Views;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.Prism;
using Elretra.Tools.Helpers;
using Elretra.Tools.Popups;
using Unity;
using Unity.Lifetime;
using Prism.Events;
using Prism.Regions;
using TransferManager.PcmMonitors.Computers;
using WizardModule;

namespace TransferManager.ControlTransfer.ViewModels
{
    public class PcmoverUiBootstrapper : SecondaryUnityBootstrapper
    {
        private readonly IUnityContainer _originalContainer;

        private readonly string _name;
        private readonly WizardParameters _p;
        /// <summary>
        /// Static, so the count is shared by every bootstrapper and each one gets its own log file:
        /// the first writes PcmoverUi0.log and the next PcmoverUi1.log.
        /// </summary>
        private static int _count=0;
        private readonly PcmMonitor _mon;
        private Action<IUnityContainer> _callback;

        public PcmoverUiViewModel UiVm
        {
            get; private set;
        }

        private readonly IRegion _pcmoverUiRegion;

        public PcmoverUiBootstrapper(IUnityContainer originalContainer, WizardParameters p, string name, PcmMonitor mon, Action<IUnityContainer> callback)
        {
            _originalContainer = originalContainer;
            _name = name;
            _p = p;
            _mon = mon;
            _callback = callback;
            var regionManager = originalContainer.Resolve<IRegionManager>();

            // The region is looked up once in the parent's region manager, so Activate and
            // RemoveShell work against the parent region.
            _pcmoverUiRegion = regionManager.Regions[RegionNames.PcmoverUiRegion];
        }

        protected override void ConfigureContainer()
        {
            // Registered before base.ConfigureContainer, so this container holds a single region
            // manager built on the child container.
            Container.RegisterInstance<IRegionManager>(new LlRegionManager(Container), new ContainerControlledLifetimeManager());
            base.ConfigureContainer();
            // Maps the child region manager to its container; RemoveShell removes this entry.
            RegionManagerToContainerMap.Current.Add(Container.Resolve<IRegionManager>(), Container);

            var ts = new LlTraceSource("PCmoverUI")
            {
                EnabledSettingName = "PCmoverUILoggingEnabled"
            };

            ts.InitLogging(Path.Combine(_p.LogFolder, $"PcmoverUi{_count++}.log"), null);
            ts.TraceInformation("Transfer Manager Build " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
            ts.TraceInformation(_name);
            Container.RegisterInstance<LlTraceSource>(ts, new ContainerControlledLifetimeManager());

            // The callback runs once with the configured container and is then cleared, so a later
            // call does not run it again.
            _callback?.Invoke(Container);
            _callback = null;
     }

        protected override IUnityContainer CreateContainer()
        {
            return base.CreateContainer();
        }

        protected override IRegionBehaviorFactory ConfigureDefaultRegionBehaviors()
        {
            var regionBehaviors = Container.Resolve<IRegionBehaviorFactory>();

            if (regionBehaviors != null)
            {
                // Override mapping used to register RegionManager instances into regions.
                regionBehaviors.AddIfMissing(
                    CustomRegionManagerRegistrationBehavior.BehaviorKey,
                    typeof(CustomRegionManagerRegistrationBehavior));

            }

            regionBehaviors = base.ConfigureDefaultRegionBehaviors();

            return regionBehaviors;
        }

        protected override async void InitializeModules()
        {
            base.InitializeModules();

            var module = _originalContainer.Resolve<WizardModuleModule>();
            if (module != null)
            {
                try
                {
                    // A false result shows the policy-load error with the policy path and marks
                    // the UI as exited. Any exception here sets the same state without a dialog.
                    // Both paths need UiVm, which CreateShell sets.
                    var success = module.DeferredInitialize(Container, _p);
                    if (!success)
                    {
                        var ea = _originalContainer.Resolve<IEventAggregator>();

                        await WPFMessageBox.ShowDialogAsync(_originalContainer, ea, string.Format(Resources.ERROR_PolicyLoadError, _p.PolicyInfo.PolicyPath), Resources.ERROR);

                        UiVm.State = PcmoverUiViewModel.UiState.ExitedEngineTerminated;
                    }
                }
                catch
                {
                    UiVm.State = PcmoverUiViewModel.UiState.ExitedEngineTerminated;
                }

            }

        }

        protected override DependencyObject CreateShell()
        {
            var view = new PcmoverUiView(_originalContainer, Container, _mon);
            // The view builds its own view model; keeping it here lets InitializeModules change
            // its State.
            UiVm = view.Vm;
            UiVm.TransferName = _name;

            return view;
        }

        protected override void InitializeShell()
        {
            _pcmoverUiRegion.Add(Shell);
            // Attaches the child region manager to the shell, so regions declared inside the view
            // are registered in the child rather than the parent.
            RegionManager.SetRegionManager(Shell, Container.Resolve<IRegionManager>());
            _pcmoverUiRegion.Activate(Shell);
        }

        internal void Activate()
        {
            // Does nothing once RemoveShell has cleared Shell.
            if ((_pcmoverUiRegion != null) && (Shell != null))
            {
                _pcmoverUiRegion.Activate(Shell);
            }
        }

        public void RemoveShell()
        {
            if (Shell != null)
            {
                _pcmoverUiRegion.Remove(Shell);
                // Clearing Shell makes a repeated RemoveShell skip the region removal. The mapping
                // removal below still runs on every call.
                Shell = null;
            }

            RegionManagerToContainerMap.Current.Remove(Container.Resolve<IRegionManager>());
        }
    }
}
