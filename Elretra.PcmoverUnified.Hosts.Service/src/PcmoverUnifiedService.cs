/*
 * Runs the unified manager's service host as a Windows service. Main points the working directory
 * at the executable's folder and hands a service instance to the service control manager. OnStart
 * gets the host from the manager, and OnStop calls the manager's stop hook before closing the host
 * and clearing it. ProjectInstaller registers the service under the same name, running as
 * LocalSystem and starting automatically.
 */
namespace Elretra.PcmoverUnified.Hosts.Service
{
    using System;
    using System.Configuration.Install;
    using System.IO;
    using System.Reflection;
    using System.ServiceModel;
    using System.ServiceProcess;
    using System.Threading.Tasks;

    internal class PcmoverUnifiedWindowsService : ServiceBase
    {
        private ServiceHost _host;

        public static void Main(string[] args)
        {
            // Fixes the problem with the working directory being different when started as windows service
            Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            Run(new PcmoverUnifiedWindowsService(args));
        }

        public PcmoverUnifiedWindowsService(string[] args)
        {
            ServiceName = ProjectInstaller.ServiceName;
        }

        protected override void OnStart(string[] args)
        {
           // Creating the host only when none exists keeps a repeated start from replacing a live
           // host.
           if (this._host == null)
            {
                var manager = new PcmoverUnified.Service.UnifiedManager();
                this._host = manager.CreateServiceHost();
            }
        }

        protected override void OnStop()
        {
            if (this._host != null)
            {
                // The manager's stop hook runs only when the host carries a singleton instance,
                // and it runs before Close.
                if (this._host.SingletonInstance != null)
                {
                    ((PcmoverUnified.Service.UnifiedManager)this._host.SingletonInstance).OnStop();
                }

                this._host.Close();
                // Clearing the field lets a later OnStart build a fresh host and turns any further
                // OnStop into a no-op.
                this._host = null;
            }
        }
        
        public void OnServiceStarted()
        {
            //// Empty implementation
        }

        public void OnServiceStopped()
        {
            //// Empty implementation
        }

        public void OnLoaderUninstalled()
        {
            // Runs on a background task so the caller returns at once; after one second it
            // releases the host, then asks the service to stop.
            Task.Run(async () =>
            {
                await Task.Delay(1000);
                OnStop();
                Stop();
            });
        }
    }

    // Provide the ProjectInstaller class which allows the service to be 
    // installed by the installer utility.
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// Shared by the service constructor and the installer, so the installed name and the
        /// runtime name match.
        /// </summary>
        public static string ServiceName = "PcmoverUnifiedService";

        private readonly ServiceProcessInstaller process;
        private readonly ServiceInstaller service;

        public ProjectInstaller()
        {
            this.process = new ServiceProcessInstaller
            {
                Account = ServiceAccount.LocalSystem
            };

            this.service = new ServiceInstaller
            {
                ServiceName = ServiceName,
                StartType = ServiceStartMode.Automatic
            };

            this.Installers.Add(this.process);
            this.Installers.Add(this.service);
        }
    }
}
