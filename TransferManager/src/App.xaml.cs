/*
 * Starts the WPF application as a single instance. The constructor picks a per-machine or per-user
 * work folder and claims a named mutex. When another instance already holds the mutex, this
 * process brings that instance's main window forward, logs to a separate reactivation log and
 * exits. A first instance instead opens the main log, and OnStartup later hands the startup
 * arguments and work folder to the Bootstrapper, which builds the container and shell. The trace
 * source created here is shared with the Bootstrapper and also records the thread count on exit.
 */
using Elretra.Tools.Helpers;
using Elretra.Tools.NativeMethods;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;

[assembly: InternalsVisibleTo("TransferManager_Tests")]
[assembly: InternalsVisibleTo("Automation_Tests_PCmover_2017")]
[assembly: InternalsVisibleTo("$WeavePluggableBuilder$")]
[assembly: InternalsVisibleTo("Automation_Tests_Mock_2017")]

namespace TransferManager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held in a field so the mutex stays referenced, and owned, for the lifetime of the App
        /// object; later instances detect it by its name.
        /// </summary>
        private Mutex m;
        private LlTraceSource _ts;
        private string _workFolder;

        public App()
        {
            // Administrators use the machine-wide application data folder and other users their
            // own profile's application data folder, so logs and work files go where the account
            // can write.
            Environment.SpecialFolder workFolderParent = IdentityHelper.IsAdministrator
                    ? Environment.SpecialFolder.CommonApplicationData
                    : Environment.SpecialFolder.ApplicationData;

            _workFolder = Path.Combine(Environment.GetFolderPath(workFolderParent), "Elretra\\TransferManager");
            CodeHelper.trycatch(() =>
            {
                Directory.CreateDirectory(_workFolder);
            });

            _ts = new LlTraceSource("TransferManager");

            // Mutex should be named something unique (GUID)
            m = new Mutex(
                true,
                "F9ADAD89-2D1D-4D9D-ADDB-278A97DCC468",
                out bool instanceCountOne);

            // Create single instance
            if (!instanceCountOne)
            {
                // A duplicate instance logs to its own file, so it does not share
                // TransferManager.log with the instance already running.
                _ts.InitLogging(Path.Combine(_workFolder, "TransferManager_Reactivate.log"));
                _ts.TraceError("Mutex already exists, reactivating other instance");
                try
                {
                    // The list includes this process, which has not created its window yet at this
                    // point and so takes the no-window branch; each other instance with a window
                    // is brought forward and restored if minimized.
                    Process[] processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
                    foreach (Process process in processes)
                    {
                        _ts.TraceVerbose($"Process {process.Id} has {process.Threads.Count} threads");
                        System.IntPtr h = process.MainWindowHandle;
                        if (h != IntPtr.Zero)
                        {
                            _ts.TraceVerbose($"Reactivating {h}");
                            User32.SetForegroundWindow(h);
                            if (User32.IsIconic(h))
                            {
                                User32.OpenIcon(h);
                            }
                        }
                        else
                        {
                            _ts.TraceVerbose($"Found another instance, but it has no main window");
                        }
                    }
                }
                catch
                {
                }
                _ts.TraceInformation("Exiting");

                // Ends the process before OnStartup runs, so no window or bootstrapper is created
                // for the duplicate.
                Environment.Exit(0);

            }

            _ts.InitLogging(Path.Combine(_workFolder, "TransferManager.log"));
            Exit += App_Exit;

        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var bootStrapper = new Bootstrapper(new TransferManagerConfiguration(e, _workFolder), _ts);
            bootStrapper.Run();

        }


        protected override void OnExit(ExitEventArgs e)
        {
            int currProcessThreads = Process.GetCurrentProcess().Threads.Count;
            _ts.TraceCaller($"{currProcessThreads} threads", $"{nameof(OnExit)}");
            base.OnExit(e);
        }

        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            base.OnSessionEnding(e);
        }
    }
}
