/*
 * Runs the tray side of the loader host: the window is kept out of the taskbar, a notify icon
 * opens it and its context menu, and a timer puts the loader state in the icon's tooltip every
 * three seconds. It holds one RemotePcmoverLoadManager and the ServiceHost that manager creates at
 * a time. StartLoader builds both, and OnServiceStopped drops both and closes the host, whether
 * reached from StopLoader or from the manager after a failed call. The manager calls back through
 * IServiceNotify, possibly off the UI thread, so button changes go through Dispatcher.Invoke. If
 * no host can be created at construction, the application shuts down.
 */
using Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure;
using Elretra.PcmoverLoad.Contracts;
using Elretra.Tools.Helpers;
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Forms = System.Windows.Forms;

namespace Elretra.Pcmover.Hosts.RemotePcmoverLoader
{
    public partial class MainWindow : Window, IServiceNotify
    {
        RemotePcmoverLoadManager _pcmoverLoadManager;

        readonly LlTraceSource Ts = new LlTraceSource("PcmoverRemoteConsole");
        ServiceHost _pcmoverLoaderHost;
        Forms.NotifyIcon notifyIcon;

        /// <summary>
        /// Started only after the constructor has a host; each tick runs SetStatus on the UI
        /// thread.
        /// </summary>
        DispatcherTimer statusTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(3) };

        public MainWindow()
        {
            InitializeComponent();
            Ts.InitLoggingFromAppData(@"Elretra\PCmover\RemoteConsole.log");
            Ts.TraceInformation("Starting PcmoverRemoteConsole");

            Closing += MainWindow_Closing;

            Application.Current.MainWindow.Hide();
            Application.Current.MainWindow.ShowInTaskbar = false;

            notifyIcon = new Forms.NotifyIcon()
            {
                Icon = Properties.Resources.icon,
                Text = Properties.Resources.ProductName,
                Visible = true
            };
            notifyIcon.MouseClick += NotifyIcon_MouseClick;
            this.Deactivated += MainWindow_Deactivated;

            // Lower right-hand corner, once SizeToContent has given the window its size
            this.SizeChanged += (s, a) =>
            {
                // For example, a work area ending at 1920 and a window 300 wide gives Left = 1620,
                // so the right edge touches the work area's edge.
                this.Left = SystemParameters.WorkArea.Right - ActualWidth;
                this.Top = SystemParameters.WorkArea.Bottom - ActualHeight;
            };
            StartLoader();
            // StartLoader has already shown the error message by this point; without a host there
            // is nothing to run, so the application exits.
            if (_pcmoverLoaderHost == null)
            {
                Exit();
                return;
            }

            statusTimer.Tick += (s, a) => SetStatus();

            statusTimer.Start();
        }

        /// <summary>
        /// Closing the window closes the service host and drops the manager.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            StopLoader();
        }

        private void buttonStartLoader_Click(object sender, RoutedEventArgs e)
        {
            StartLoader();
        }

        private void buttonStopLoader_Click(object sender, RoutedEventArgs e)
        {
            StopLoader();
        }

        private void StartLoader()
        {
            // Each start makes a new manager; a previous one is simply replaced.
            var loadManager = new RemotePcmoverLoadManager(this, Ts);
            // Assigned before CreateServiceHost, because the manager calls OnServiceStarted from
            // inside it and that reads this field.
            _pcmoverLoadManager = loadManager;
            _pcmoverLoaderHost = _pcmoverLoadManager.CreateServiceHost();

            if (_pcmoverLoaderHost == null)
            {
                // Reads the local variable, because a failure inside CreateServiceHost reaches
                // OnServiceStopped, which has already cleared _pcmoverLoadManager.
                var msg = loadManager.LastException?.Message ?? "Unexpected error";

                MessageBox.Show(string.Format(Properties.Resources.Error_CreateService, Properties.Resources.ProductName, msg));
            }
        }

        private void StopLoader()
        {
            // Takes the same path as a stop reported by the manager, so both leave the fields and
            // buttons in one state.
            OnServiceStopped();
        }

        private void buttonStartPCmover_Click(object sender, RoutedEventArgs e)
        {
            StartPCmover();
        }

        private void buttonStopPCmover_Click(object sender, RoutedEventArgs e)
        {
            StopPCmover();
        }

        private void StartPCmover()
        {
            // Local copy, because OnServiceStopped can clear the field from another thread during
            // the call.
            IPcmoverLoaderUi loadManager = _pcmoverLoadManager;
            if (loadManager != null)
            {
                // A null environment makes the manager send this process's environment variables.
                // A failed call returns LoadResult.Error after the manager has already reported
                // the service stopped, so both PCmover buttons are disabled before the message
                // appears.
                var result = loadManager.Load(null);
                if(result == LoadResult.Success)
                {
                    buttonStartPCmover.IsEnabled = false;
                    buttonStopPCmover.IsEnabled = true;
                }
                else
                {
                    MessageBox.Show($"{result} error starting PCmover");
                }
            }
        }

        private void StopPCmover()
        {
            IPcmoverLoaderUi loadManager = _pcmoverLoadManager;
            if (loadManager != null)
            {
                var result = loadManager.Unload();
                if (result == LoadResult.Success)
                {
                    buttonStartPCmover.IsEnabled = true;
                    buttonStopPCmover.IsEnabled = false;
                }
                else
                {
                    MessageBox.Show($"{result} error stopping PCmover");
                }
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the update on the window's thread and waits for it, so the
        /// buttons are set before this returns to the manager.
        /// </summary>
        public void OnServiceStarted()
        {
            Dispatcher.Invoke(() =>
            {
                buttonStartLoader.IsEnabled = false;
                buttonStopLoader.IsEnabled = true;

                LoadState loadState = LoadState.UnLoaded;
                // No optional properties are requested; a null result leaves the state at
                // UnLoaded, which enables only the start button.
                var info = (_pcmoverLoadManager as IPcmoverLoaderUi)?.GetLoaderInfo(0);

                if (info != null)
                {
                    loadState = info.State;
                }
                // A state other than UnLoaded or Loaded disables both PCmover buttons.
                buttonStartPCmover.IsEnabled = loadState == LoadState.UnLoaded;
                buttonStopPCmover.IsEnabled = loadState == LoadState.Loaded;
            });
        }
        public void OnServiceStopped()
        {
            // The fields are cleared before closing, so later timer ticks and clicks find no
            // manager, and a repeated call finds no host and only resets the buttons.
            var host = _pcmoverLoaderHost;
            _pcmoverLoaderHost = null;
            _pcmoverLoadManager = null;
            // Within one of the host's own operations (a remote call that failed twice), Close would
            // wait for that operation until it times out; there the host closes once it has returned.
            if (OperationContext.Current != null)
            {
                Task.Run(() => CodeHelper.trycatch(() => host?.Close()));
            }
            else
            {
                CodeHelper.trycatch(() => host?.Close());
            }


            Dispatcher.Invoke(() =>
            {
                buttonStartLoader.IsEnabled = true;
                buttonStopLoader.IsEnabled = false;

                buttonStartPCmover.IsEnabled = false;
                buttonStopPCmover.IsEnabled = false;
            });
        }
        public void OnLoaderUninstalled()
        {
            Ts.TraceInformation("Loader uninstalled. Shut down");
            // The icon is hidden at once on the UI thread, while the stop and shutdown below wait
            // one second on a pool thread, so this returns to UninstallLoader without waiting for
            // either.
            Dispatcher.Invoke(()=> notifyIcon.Visible = false);

            Task.Run(async () =>
            {
                await Task.Delay(1000);
                Ts.TraceInformation("Stop loader");
                StopLoader();
                Ts.TraceInformation("Shut down");
                Dispatcher.Invoke(() => Application.Current.Shutdown());
            });

        }

        #region NotifyIcon-related Methods
        void Menu_Exit(object sender, RoutedEventArgs e)
        {
            Exit();
        }

        /// <summary>
        /// Reached from the tray menu, from a second launch with "/exit", and from the constructor
        /// when no host could be created.
        /// </summary>
        public void Exit()
        {
            statusTimer.Stop();
            notifyIcon.Visible = false;
            StopLoader();

            Application.Current.Shutdown();
        }

        void NotifyIcon_MouseClick(object sender, Forms.MouseEventArgs e)
        {
            // Any click shows and activates the window; a right click also opens the context menu.
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.Activate();

            if (e.Button == Forms.MouseButtons.Right)
            {
                // FindResource throws when the key is not found, and that failure is ignored.
                try
                {
                    // Open RightClickContextMenu when the right mouse button is clicked.
                    ((ContextMenu)this.FindResource("NotifyContextMenu")).IsOpen = true;
                }
                catch { }
            }
        }
        /// <summary>
        /// Leaving the window closes the tray context menu if it is open.
        /// </summary>
        void MainWindow_Deactivated(object sender, EventArgs e)
        {
            try
            {
                ((ContextMenu)this.FindResource("NotifyContextMenu")).IsOpen = false;
            }
            catch { }
        }

        void SetStatus()
        {
            try
            {
                // Local copy, because OnServiceStopped can clear the field from another thread.
                IPcmoverLoaderUi loadManager = _pcmoverLoadManager;
                if(loadManager != null)
                {
                    // A null result makes info.State throw, which the catch turns into the Error
                    // text. A failed call has also dropped the manager, so the next tick shows
                    // Unloaded.
                    var info = loadManager.GetLoaderInfo(0);
                    // The state's name is the resource key, so Loaded looks up "Loaded"; a missing
                    // key gives null and the text after the dash is empty.
                    var stateStr = Properties.Resources.ResourceManager.GetString(info.State.ToString());
                    notifyIcon.Text = $"{Properties.Resources.ProductName} - {stateStr}";
                }
                else
                {
                    notifyIcon.Text = $"{Properties.Resources.ProductName} - {Properties.Resources.Unloaded}";
                }
            }
            catch(Exception)
            {
                notifyIcon.Text = $"{Properties.Resources.ProductName} - {Properties.Resources.Error}";
            }
        }
        #endregion
    }
}
