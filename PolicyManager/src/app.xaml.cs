/*
 * Starts the application as a single instance. Main runs the App only when it holds the named
 * mutex. Startup hands control to a Prism Unity bootstrapper that loads the policy modules,
 * registers a popup policy, shows the shell and associates ".pol" files with the program. A file
 * path given at startup, or forwarded by a later launch through SignalExternalCommandLineArgs, is
 * opened by PolicyListModule.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Shell;
using Microsoft.Win32;
using Unity;
using PolicyManager.Properties;
using Prism;
using Prism.Unity;
using Prism.Modularity;
using System.Windows;

namespace PolicyManager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : ISingleInstanceApp
    {
        private const string _uniqueMutexName = "A3B21163-6581-4BEF-9BBC-24501A0FA946";

        [STAThread()]
        public static void Main()
        {
            // Later launches fail this check and exit; their arguments reach the running instance
            // through SignalExternalCommandLineArgs.
            if (SingleInstance<App>.InitializeAsFirstInstance(_uniqueMutexName))
            {
                var application = new App();


                application.InitializeComponent();
                application.Run();

                // Allow single instance code to perform cleanup operations
                SingleInstance<App>.Cleanup();
            }
        }

        Bootstrapper bootstrapper;

        private void App_Startup(object sender, StartupEventArgs e)
        {
            bootstrapper = new Bootstrapper(e);
            bootstrapper.Run();
        }


        /// <inheritdoc />
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // The forwarded list is read from index 1, unlike the startup arguments, which are
            // read from index 0.
            if (args.Count > 1)
            {
                var filename = args[1];
                bootstrapper.OpenFile(filename);
                Application.Current.MainWindow.Activate();
                // Setting Topmost and clearing it again brings the window to the front without
                // leaving it always on top.
                Application.Current.MainWindow.Topmost = true;
                Application.Current.MainWindow.Topmost = false;
                Application.Current.MainWindow.Focus();
            }

            return true;
        }
    }
    class Bootstrapper : UnityBootstrapper
    {
        private readonly StartupEventArgs startupEventArgs;

        [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern void SHChangeNotify(UInt32 wEventId, UInt32 uFlags, IntPtr dwItem1, IntPtr dwItem2);

        public Bootstrapper(StartupEventArgs e)
        {
            startupEventArgs = e;
        }

        protected override System.Windows.DependencyObject CreateShell()
        {
            return Container.Resolve<Views.MainWindow>();
        }

        /// <summary>
        /// The file association is written before the shell window is shown.
        /// </summary>
        protected override void InitializeShell()
        {
            RegisterApp();
            App.Current.MainWindow.Show();
        }

        protected override void ConfigureModuleCatalog()
        {
            base.ConfigureModuleCatalog();
            var catalog = (ModuleCatalog)ModuleCatalog;
            catalog.AddModule(typeof(PolicyEditorModule.PolicyEditorModule));
            catalog.AddModule(typeof(PolicyListModule.PolicyListModule));

        }

        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();
            // ContainerControlledLifetimeManager makes this one MessageBoxPolicy the instance
            // every resolve of IMessageBoxPolicy returns.
            Container.RegisterInstance(typeof(Elretra.Tools.Popups.IMessageBoxPolicy), new MessageBoxPolicy(), new Unity.Lifetime.ContainerControlledLifetimeManager());
        }

        protected override void InitializeModules()
        {
            base.InitializeModules();

            // Only the first argument is tried, and a path that does not exist is ignored
            // silently.
            if (startupEventArgs.Args.Length > 0)
            {
                var fileName = startupEventArgs.Args[0];
                if (File.Exists(fileName))
                {
                    OpenFile(fileName);
                }
            }
        }

        public void OpenFile(string fileName)
        {
            var plm = Container.Resolve<PolicyListModule.PolicyListModule>();
            // The existence check is repeated because this method is also reached from
            // SignalExternalCommandLineArgs without one.
            if (File.Exists(fileName))
            {
                plm.OpenFile(fileName);
            }
        }

        private void RegisterApp()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PolicyManager.exe");
            RegisterForFileExtension(".pol", path);
        }

        private static void RegisterForFileExtension(string extension, string applicationPath)
        {
            // The key is looked up under the machine-wide hive first, then under the current
            // user's. An existing association in either hive is left untouched.
            var extensionClassKey = "Software\\Classes\\" + extension;

            var classesCommandKey = Registry.LocalMachine.OpenSubKey(extensionClassKey);
            if (classesCommandKey is null)
            {
                classesCommandKey = Registry.CurrentUser.OpenSubKey(extensionClassKey);
                if (classesCommandKey is null)
                {
                    // Only when neither hive has the key is a per-user one created. Its open
                    // command quotes both the program path and "%1", e.g.
                    // "C:\App\PolicyManager.exe" "doc.pol", and the shell is then notified.
                    classesCommandKey = Registry.CurrentUser.CreateSubKey(extensionClassKey);
                    classesCommandKey.CreateSubKey("shell\\open\\command").SetValue("", "\"" + applicationPath + "\" \"%1\"");
                    Bootstrapper.SHChangeNotify(0x08000000, 0, IntPtr.Zero, IntPtr.Zero);
                }
            }
            classesCommandKey?.Close();
        }

        public class MessageBoxPolicy :  Elretra.Tools.Popups.IMessageBoxPolicy 
        {
            public bool SuppressMessageBoxes 
            { 
                get
                {
                    // Always false, so popups are never suppressed.
                    return false;
                }
            }
        }
    }
}
