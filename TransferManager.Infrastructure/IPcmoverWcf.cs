using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverUnified.Contracts;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// Finds the computers' service endpoints, publishing them as <see cref="DiscoveryEvents"/>,
    /// and connects to them. Each Connect returns null when the connection did not open.
    /// </summary>
    public interface IPcmoverWcf
    {
        /// <summary> A copy of the endpoints known now. </summary>
        IEnumerable<PcmoverEndpointAddress> GetKnownEndpoints();

        void RemoveHostEndpoints(string hostName);

        void RemoveEndpoint(EndpointAddress endpointAddress);

        void RemoveEndpointData(PcmoverEndpointAddress pcmAddress);

        void AddEndpointData(PcmoverEndpointAddress pcmAddress);

        void StopDiscovery();

        /// <summary> Starts a discovery pass now. </summary>
        void RefreshDiscovery();

        /// <summary> Lets discovery report the host again, whatever the host filters say. </summary>
        void AllowHost(string hostName);

        Task<IPcmoverLoaderConnection> ConnectToLoaderServiceAsync(EndpointAddress endpointAddress);

        Task<IPcmoverLoaderConnection> ConnectToLoaderUiAsync(EndpointAddress endpointAddress);

        Task<IPcmoverQueryConnection> ConnectToPcmoverQueryAsync(EndpointAddress endpointAddress);

        Task<IPcmoverMonitorConnection> ConnectToPcmoverMonitorAsync(EndpointAddress endpointAddress, IPcmoverMonitorCallback callback);

        Task<IPcmoverControlConnection> ConnectToPcmoverControlAsync(EndpointAddress endpointAddress, IPcmoverControlCallback callback);

        Task<IDownloadMonitorConnection> ConnectToDownloadMonitorAsync(EndpointAddress endpointAddress, IDownloadMonitorCallback callback);

        Task<IPcmoverUnifiedConnection> ConnectToUnifiedAsync(EndpointAddress endpointAddress, IPcmoverUnifiedCallback callback);
    }
}
