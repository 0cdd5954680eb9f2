namespace Elretra.Pcmover.Hosts.Service
{
    using System;
    using System.Configuration.Install;
    using System.IO;
    using System.Reflection;
    using System.ServiceModel;
    using System.ServiceProcess;
    using System.Threading.Tasks;
    using Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure;

    /// <summary>
    /// The loader Windows service: hosts a <see cref="PcmoverLoadManager"/>, which starts and stops
    /// the engine host process on request.
    /// </summary>
    internal class PcmoverLoaderWindowsService : ServiceBase, IServiceNotify
    {
        private ServiceHost _host;

        public static void Main(string[] args)
        {
            // The manager finds PcmoverEngine.exe and the PCmover folder (".") relative to the working directory.
            Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            Run(new PcmoverLoaderWindowsService());
        }

        public PcmoverLoaderWindowsService()
        {
            ServiceName = ProjectInstaller.ServiceName;
        }

        protected override void OnStart(string[] args)
        {
            if (this._host == null)
            {
                this._host = new PcmoverLoadManager(this).CreateServiceHost();
            }
        }

        protected override void OnStop()
        {
            this._host?.Close();
            this._host = null;
        }

        public void OnServiceStarted()
        {
        }

        public void OnServiceStopped()
        {
        }

        /// <summary>
        /// The uninstaller is under way: the service stops a second later, after the call returns.
        /// </summary>
        public void OnLoaderUninstalled()
        {
            Task.Run(async () =>
            {
                await Task.Delay(1000);
                OnStop();
                Stop();
            });
        }
    }

    /// <summary>
    /// Lets the installer utility install the service.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public static string ServiceName = "PcmoverLoaderService";

        public ProjectInstaller()
        {
            this.Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            this.Installers.Add(new ServiceInstaller { ServiceName = ServiceName, StartType = ServiceStartMode.Automatic });
        }
    }
}
