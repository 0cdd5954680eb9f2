/*
 * Starts the tray application as a single instance keyed by a fixed mutex name and acts on "/exit"
 * on the command line. In the first instance, App_Startup either shuts down at once or creates and
 * shows the main window. Arguments from later launches arrive in SignalExternalCommandLineArgs,
 * where "/exit" closes the running window through MainWindow.Exit.
 */
using Microsoft.Shell;
using System.Windows;

namespace Elretra.Pcmover.Hosts.RemotePcmoverLoader
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        private const string _uniqueMutexName = "93B291BD-C648-4DF3-BD0F-7D2034731463";
        MainWindow _mainWindow;

        [System.STAThread]
        static public void Main()
        {
            if (SingleInstance<App>.InitializeAsFirstInstance(_uniqueMutexName))
            {
                var app = new App();
                app.InitializeComponent();
                // Run blocks until the application shuts down, so Cleanup runs only after the
                // message loop has ended.
                app.Run();

                // Allow single instance code to perform cleanup operations
                SingleInstance<App>.Cleanup();
            }
        }

        public App() : base()
        {
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            var rplParams = new RplParams(e.Args);

            // "/exit" passed to the first instance ends it before any window, loader proxy or
            // service host exists.
            if (rplParams.ShouldExit)
            {
                Shutdown();
                return;
            }

            // Create main application window
            _mainWindow = new MainWindow();
            _mainWindow.Show();
        }

        public bool SignalExternalCommandLineArgs(System.Collections.Generic.IList<string> args)
        {
            // handle command line arguments of second instance
            var rplParams = new RplParams(args);

            if (rplParams.ShouldExit)
            {
                // _mainWindow is still null when the first instance shut down in App_Startup,
                // hence the null check.
                _mainWindow?.Exit();
            }

            return true;
        }
    }
}
