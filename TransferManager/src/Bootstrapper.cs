/*
 * Configures the Prism application on a Unity container. When Run is called, the base bootstrapper
 * calls the overrides here in a fixed order. It builds the module catalog from the startup
 * configuration and registers replacement region manager services ahead of the defaults. It then
 * adds a StackPanel region adapter and an extra region behavior, and resolves and shows the main
 * window before the modules are initialized. The configuration and the trace source passed in are
 * registered in the container, so modules and views can resolve them.
 */
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.Prism;
using TransferManager.Views;
using Elretra.Tools.Helpers;
using Unity;
using Unity.Lifetime;
using Prism.Modularity;
using Prism.Regions;
using Prism.Regions.Behaviors;
using Prism.Unity;
using System.Windows;
using System.Windows.Controls;

namespace TransferManager
{
    /// <summary>
    /// Class to start Prism Project
    /// </summary>
    public class Bootstrapper : UnityBootstrapper
    {
        private readonly TransferManagerConfiguration _config;
        private readonly LlTraceSource _ts;

        /// <summary>
        /// Bootstrapper initialization
        /// </summary>
        /// <param name="config"> transfer manager configuration </param>
        public Bootstrapper(TransferManagerConfiguration config, LlTraceSource ts)
        {
            _config = config;
            _ts = ts;
        }

        /// <summary>
        /// Default shell creation
        /// </summary>
        /// <returns> Shell </returns>
        protected override DependencyObject CreateShell()
        {
            // Creating the first Window on the UI thread makes WPF set
            // Application.Current.MainWindow to it, which InitializeShell relies on.
            return Container.Resolve<MainWindow>();
        }

        protected override void InitializeShell()
        {
            Application.Current.MainWindow.Show();
        }

        /// <summary>
        /// The assembly and namespace share one prefixed name; for example "Computers" becomes type
        /// "TransferManager.Computers.ComputersModule" in assembly "TransferManager.Computers".
        /// </summary>
        private void AddTransferModule(string baseName)
        {
            var ns = "TransferManager." + baseName;

            AddModule(ns, ns, baseName + "Module");
        }

        /// <summary>
        /// Policy modules use one name for assembly, namespace and type, so "PolicyListModule"
        /// gives "PolicyListModule.PolicyListModule,PolicyListModule".
        /// </summary>
        private void AddPolicyModule(string module)
        {
            AddModule(module, module, module);
        }

        private void AddModule(string assemblyName, string ns, string moduleTypeName)
        {
            // ModuleType is an assembly-qualified type name in the form namespace.type,assembly.
            ModuleInfo ModuleInfo = new ModuleInfo
            {
                ModuleName = moduleTypeName,
                ModuleType = ns + "." + moduleTypeName + "," + assemblyName
            };

            ModuleCatalog.AddModule(ModuleInfo);
        }

        /// <summary>
        /// Configure module catalog
        /// </summary>
        protected override void ConfigureModuleCatalog()
        {
            base.ConfigureModuleCatalog();

            if (_config.UseTransferManager)
            {
                // Exactly one service module is added, the mock set when /mock was given; the
                // other transfer modules follow in catalog order.
                if (_config.UseMock)
                    AddTransferModule("MockServices");
                else
                    AddTransferModule("Services");

                AddTransferModule("PcmMonitors");

                ((Prism.Modularity.ModuleCatalog)ModuleCatalog).AddModule(typeof(WizardModule.WizardModuleModule));

                AddTransferModule("ControlTransfer");
                AddTransferModule("Computers");
                AddTransferModule("PcmDetail");
                AddTransferModule("Transfers");
                AddTransferModule("ConfigureTransfer");
            }

            if (_config.UsePolicyManager)
            {
                AddPolicyModule("PolicyListModule");
                AddPolicyModule("PolicyEditorModule");
            }
        }

        /// <summary>
        /// Configure container services
        /// </summary>
        protected override void ConfigureContainer()
        {

            // Registered before base.ConfigureContainer, whose default registrations skip types
            // that are already registered, so this region manager replaces Prism's default as a
            // singleton.
            Container.RegisterInstance<IRegionManager>(new LlRegionManager(Container),
                new ContainerControlledLifetimeManager());

            base.ConfigureContainer();

            Container.RegisterInstance<RegionManagerToContainerMap>(new RegionManagerToContainerMap(Container, _ts), new ContainerControlledLifetimeManager());


            // Register our replacement behavior which has available the passed container
            Container.RegisterType<DelayedRegionCreationBehavior, DerivedDelayedRegionCreationBehavior>();

            // Shares the App's trace source, so types resolved from the container log to the same
            // file the App constructor opened.
            Container.RegisterInstance<LlTraceSource>(_ts, new ContainerControlledLifetimeManager());
            Container.RegisterInstance<Elretra.Tools.Popups.IMessageBoxPolicy>(new MessageBoxPolicy(), new ContainerControlledLifetimeManager());
            // Exposes the parsed startup switches and the work folder to any type that takes
            // ITransferManagerConfiguration.
            Container.RegisterInstance<ITransferManagerConfiguration>(_config);
        }


        /// <summary>
        /// Configure Different Region Bahaviors
        /// </summary>
        /// <returns> RegionAdapterMappings </returns>
        protected override RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            RegionAdapterMappings mappings = base.ConfigureRegionAdapterMappings();
            // Lets views declare regions on StackPanel hosts; the adapter is resolved so the
            // container supplies its IRegionBehaviorFactory.
            mappings.RegisterMapping(typeof(StackPanel), Container.Resolve<StackPanelRegionAdapter>());
            return mappings;
        }

        protected override IRegionBehaviorFactory ConfigureDefaultRegionBehaviors()
        {
            var factory = Container.Resolve<IRegionBehaviorFactory>();
            // Added before the base adds its defaults; because both use AddIfMissing, a default
            // behavior with the same key is not added afterwards.
            factory?.AddIfMissing(CustomRegionManagerRegistrationBehavior.BehaviorKey, typeof(CustomRegionManagerRegistrationBehavior));

            return base.ConfigureDefaultRegionBehaviors();
        }


        /// <summary>
        /// Configure Service Locator
        /// </summary>
        protected override void ConfigureServiceLocator()
        {
            base.ConfigureServiceLocator();
        }

        /// <summary>
        /// Configure the view model locator.
        /// </summary>
        protected override void ConfigureViewModelLocator()
        {
            base.ConfigureViewModelLocator();
        }

        protected override IUnityContainer CreateContainer()
        {
            return base.CreateContainer();
        }

        protected override Prism.Logging.ILoggerFacade CreateLogger()
        {
            return base.CreateLogger();
        }

        protected override IModuleCatalog CreateModuleCatalog()
        {
            return base.CreateModuleCatalog();
        }

        protected override void InitializeModules()
        {
            base.InitializeModules();
        }

        protected override void RegisterFrameworkExceptionTypes()
        {
            base.RegisterFrameworkExceptionTypes();
        }

        /// <summary>
        /// Prism calls the overrides above in this order: logger, module catalog, container,
        /// service locator, view model locator, region adapters, region behaviors, exception types,
        /// shell, then modules.
        /// </summary>
        public override void Run(bool runWithDefaultConfiguration)
        {
            base.Run(runWithDefaultConfiguration);
        }
    }
}
