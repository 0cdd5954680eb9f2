// Stand-in for Prism 6 (Prism.Unity), which no registry serves: only the members the tree calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CommonServiceLocator;
using Prism.Events;
using Prism.Logging;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Unity;

namespace Prism.Unity
{
    /// <summary>
    /// Starts a Prism program on a Unity container. <see cref="Run(bool)"/> calls the steps in this order:
    /// CreateLogger, CreateModuleCatalog, ConfigureModuleCatalog, CreateContainer, ConfigureContainer,
    /// ConfigureServiceLocator, ConfigureViewModelLocator, ConfigureRegionAdapterMappings,
    /// ConfigureDefaultRegionBehaviors, RegisterFrameworkExceptionTypes, CreateShell, (when there is a shell)
    /// giving it the region manager and InitializeShell, then InitializeModules.
    /// </summary>
    public abstract class UnityBootstrapper
    {
        private bool _useDefaultConfiguration = true;

        public IUnityContainer Container { get; protected set; }

        protected ILoggerFacade Logger { get; set; }

        protected IModuleCatalog ModuleCatalog { get; set; }

        protected DependencyObject Shell { get; set; }

        public void Run() => Run(true);

        /// <summary> Runs the steps; without the default configuration the container gets no default services. </summary>
        public virtual void Run(bool runWithDefaultConfiguration)
        {
            _useDefaultConfiguration = runWithDefaultConfiguration;

            Logger = CreateLogger() ?? throw new InvalidOperationException("CreateLogger returned no logger.");
            Log("Logger was created.");

            ModuleCatalog = CreateModuleCatalog() ?? throw new InvalidOperationException("CreateModuleCatalog returned no catalog.");
            ConfigureModuleCatalog();

            Container = CreateContainer() ?? throw new InvalidOperationException("CreateContainer returned no container.");
            ConfigureContainer();
            ConfigureServiceLocator();
            ConfigureViewModelLocator();
            ConfigureRegionAdapterMappings();
            ConfigureDefaultRegionBehaviors();
            RegisterFrameworkExceptionTypes();

            Log("Creating the shell.");
            Shell = CreateShell();
            if (Shell != null)
            {
                RegionManager.SetRegionManager(Shell, Container.Resolve<IRegionManager>());
                RegionManager.UpdateRegions();
                InitializeShell();
            }

            InitializeModules();
            Log("Bootstrapper sequence completed.");
        }

        protected virtual ILoggerFacade CreateLogger() => new TraceLogger();

        protected virtual IModuleCatalog CreateModuleCatalog() => new ModuleCatalog();

        /// <summary> Adds the program's modules to <see cref="ModuleCatalog"/>; none by default. </summary>
        protected virtual void ConfigureModuleCatalog()
        {
        }

        protected virtual IUnityContainer CreateContainer() => new UnityContainer();

        /// <summary>
        /// Registers the logger and the catalog and, with the default configuration, the services a derived
        /// bootstrapper has not registered already: the event aggregator, the region manager, the region adapter
        /// mappings and the region behaviour factory, all single instances.
        /// </summary>
        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance(Logger);
            Container.RegisterInstance(ModuleCatalog);
            if (!_useDefaultConfiguration) return;

            RegisterInstanceIfMissing<IServiceLocator>(new UnityServiceLocatorAdapter(Container));
            RegisterInstanceIfMissing<IEventAggregator>(new EventAggregator());
            RegisterInstanceIfMissing<IRegionManager>(new RegionManager());
            RegisterInstanceIfMissing(new RegionAdapterMappings());
            RegisterInstanceIfMissing<IRegionBehaviorFactory>(new RegionBehaviorFactory(Container.Resolve<IServiceLocator>()));
        }

        /// <summary> Makes the container the common service locator, through which regions build their behaviours and views. </summary>
        protected virtual void ConfigureServiceLocator()
        {
            var serviceLocator = Container.Resolve<IServiceLocator>();
            ServiceLocator.SetLocatorProvider(() => serviceLocator);
        }

        /// <summary> Auto-wired view models are built by the container. </summary>
        protected virtual void ConfigureViewModelLocator()
        {
            ViewModelLocator.ViewModelFactory = type => Container.Resolve(type);
        }

        /// <summary> Maps Selector, ItemsControl and ContentControl (and their subclasses) to their region adapters. </summary>
        protected virtual RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            var mappings = Container.Resolve<RegionAdapterMappings>();
            mappings.RegisterMapping(typeof(Selector), Container.Resolve<SelectorRegionAdapter>());
            mappings.RegisterMapping(typeof(ItemsControl), Container.Resolve<ItemsControlRegionAdapter>());
            mappings.RegisterMapping(typeof(ContentControl), Container.Resolve<ContentControlRegionAdapter>());
            return mappings;
        }

        /// <summary>
        /// Adds the default region behaviours under keys not taken yet: registering a region with its region
        /// manager ("RegionManagerRegistration"), and filling it with the views registered for its name
        /// ("AutoPopulate").
        /// </summary>
        protected virtual IRegionBehaviorFactory ConfigureDefaultRegionBehaviors()
        {
            var factory = Container.Resolve<IRegionBehaviorFactory>();
            factory.AddIfMissing(RegionManagerRegistrationBehavior.BehaviorKey, typeof(RegionManagerRegistrationBehavior));
            factory.AddIfMissing(AutoPopulateRegionBehavior.BehaviorKey, typeof(AutoPopulateRegionBehavior));
            return factory;
        }

        /// <summary> A step for programs that keep a list of framework exception types; this one keeps none. </summary>
        protected virtual void RegisterFrameworkExceptionTypes()
        {
        }

        protected abstract DependencyObject CreateShell();

        /// <summary> Shows the shell; does nothing by default. </summary>
        protected virtual void InitializeShell()
        {
        }

        /// <summary>
        /// Loads each module of the catalog, in catalog order, by its assembly-qualified type name, builds it
        /// from the container and initializes it. A type that cannot be loaded throws.
        /// </summary>
        protected virtual void InitializeModules()
        {
            foreach (ModuleInfo moduleInfo in ModuleCatalog.Modules)
            {
                Log($"Initializing module {moduleInfo.ModuleName}.");
                Type moduleType = Type.GetType(moduleInfo.ModuleType, true);
                var module = (IModule)Container.Resolve(moduleType);
                module.Initialize();
            }
        }

        private void Log(string message) => Logger.Log(message, Category.Debug, Priority.Low);

        private void RegisterInstanceIfMissing<T>(T instance)
        {
            if (!Container.IsRegistered<T>()) Container.RegisterInstance(instance);
        }
    }
}
