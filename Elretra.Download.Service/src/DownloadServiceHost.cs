/*
 * Hosts one shared service object with discovery support, setting a versioned contract namespace
 * and registering query, monitor and control endpoints when constructed.
 */
using Elretra.Discovery.Infrastructure;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers;

namespace Elretra.Download.Service
{
    public class DownloadServiceHost : LlServiceHostWithDiscovery
    {
        public DownloadServiceHost(object singletonInstance, LlTraceSource ts)
            : base(singletonInstance, ts)
        {
            ContractNamespace = "http://elretra.com/services/downloadcontracts/v2.0041";
            // The three endpoints are added in a fixed order: query, then monitor, then control.
            Endpoints.Add(new DownloadQueryEndpoint());
            Endpoints.Add(new DownloadMonitorEndpoint());
            Endpoints.Add(new DownloadControlEndpoint());
        }
    }
}
