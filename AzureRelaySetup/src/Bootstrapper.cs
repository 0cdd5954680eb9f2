/*
 * Configures Prism with Unity: the container builds MainWindow as the shell, and ContentModule is
 * the module added to the catalog.
 */
using AzureRelaySetup.Views;
using Unity;
using Prism.Modularity;
using Prism.Unity;
using System.Windows;

namespace AzureRelaySetup
{
    class Bootstrapper : UnityBootstrapper
    {
        protected override DependencyObject CreateShell()
        {
            return Container.Resolve<MainWindow>();
        }

        /// <summary>
        /// Left empty, so the shell is not shown here; MainPageViewModel shows
        /// Application.Current.MainWindow unless a command-line mode exits first.
        /// </summary>
        protected override void InitializeShell()
        {
        }

        protected override void ConfigureModuleCatalog()
        {
            base.ConfigureModuleCatalog();

            ModuleCatalog moduleCatalog = (ModuleCatalog)ModuleCatalog;
            moduleCatalog.AddModule(typeof(ContentModule));
        }
    }
}
