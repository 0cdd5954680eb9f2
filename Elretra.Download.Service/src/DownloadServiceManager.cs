/*
 * The download plug-in of the engine host process: when asked for a host, it starts logging and
 * then builds the download manager inside a discoverable service host.
 */
using System.Collections;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using Elretra.Discovery.Infrastructure;
using Elretra.Download.Manager;
using Elretra.Service.Infrastructure;
using Elretra.Tools.Helpers;

namespace Elretra.Download.Service
{
    /// <summary>
    /// The download plug-in of the engine host process: creates the download manager and opens a
    /// <see cref="DownloadServiceHost"/> around it.
    /// </summary>
    public class DownloadServiceManager : IServiceManager
    {
        private readonly LlTraceSource Ts = new LlTraceSource("DownloadService");

        public string EnabledSettingName { set => Ts.EnabledSettingName = value; }

        public ManualResetEvent ExitEvent { private get; set; }

        public WindowsIdentity InvokerIdentity { private get; set; }

        public IDictionary InvokerEnvironment { private get; set; }

        public ServiceHost CreateServiceHost()
        {
            // Logging starts first, so the trace below and anything logged while the host is built
            // go to this file.
            Ts.InitLoggingFromAppData(@"Elretra\PCmover\DownloadService.log");
            Ts.TraceCaller("Creating the download service host");
            // The factory builds both the manager and its host, so CreateDiscoveryHost creates
            // both, with throwOnError false.
            return LlServiceHostWithDiscovery.CreateDiscoveryHost(() => new DownloadServiceHost(new DownloadManager(Ts), Ts), false);
        }

        public void OnStop() => Ts.TraceCaller("Stopping");
    }
}
