/*
 * Starts the WPF application as a single instance and hands startup to the Prism bootstrapper.
 */
using Prism.Unity;
using System;
using System.Threading;
using System.Windows;

namespace AzureRelaySetup
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private Mutex m;

        public App()
        {
            bool createdNew;
            // A second process finds the named mutex already created and exits with code 0 before
            // any window is built; the field keeps the first instance's mutex referenced for the
            // life of the app.
            m = new Mutex(true, "4EA5D847-3A0E-84B3-3247-40ED9476A81C", out createdNew);
            if (!createdNew)
            {
                Environment.Exit(0);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Bootstrapper bootstrapper = new Bootstrapper();
            bootstrapper.Run();
        }
    }
}
