// Stand-in for the migration engine service plug-in (PcmoverService.dll), which is not rebuilt: the
// plug-in's IServiceManager, which hosts the PCmover contracts on the PCmover endpoints.
using System.Collections;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using Elretra.Discovery.Infrastructure;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Service.Infrastructure;
using Elretra.Tools.Helpers;

namespace Elretra.Pcmover.Service
{
    /// <summary>
    /// The PCmover plug-in of the engine host process: creates the service object and opens a
    /// <see cref="PcmoverServiceHost"/> around it.
    /// </summary>
    public class PcmoverServiceManager : IServiceManager
    {
        private readonly LlTraceSource Ts = new LlTraceSource("PcmoverService");

        public string EnabledSettingName { set => Ts.EnabledSettingName = value; }

        /// <summary> Set by ShutdownPcmoverApp(true), to end the host process. </summary>
        public ManualResetEvent ExitEvent { private get; set; }

        public WindowsIdentity InvokerIdentity { private get; set; }

        public IDictionary InvokerEnvironment { private get; set; }

        public ServiceHost CreateServiceHost()
        {
            Ts.InitLoggingFromAppData(@"Elretra\PCmover\PcmoverService.log");
            Ts.TraceCaller("Creating the PCmover service host");
            return LlServiceHostWithDiscovery.CreateDiscoveryHost(() => new PcmoverServiceHost(new PcmoverControlService(Ts, ExitEvent), Ts), false);
        }

        public void OnStop() => Ts.TraceCaller("Stopping");
    }

    /// <summary>
    /// Hosts one PCmover service object behind the query, monitor and control endpoints.
    /// </summary>
    public class PcmoverServiceHost : LlServiceHostWithDiscovery
    {
        public PcmoverServiceHost(object singletonInstance, LlTraceSource ts)
            : base(singletonInstance, ts)
        {
            ContractNamespace = "http://elretra.com/services/contracts/v2.0041";
            Endpoints.Add(new PcmoverQueryEndpoint());
            Endpoints.Add(new PcmoverMonitorEndpoint());
            Endpoints.Add(new PcmoverControlEndpoint());
        }
    }
}
