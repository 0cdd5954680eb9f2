using System.ServiceModel;
using Elretra.Pcmover.Contracts;

namespace PCmover.Infrastructure
{
    /// <summary>
    /// Opens a control channel to the PCmover service at an address, for the wizard.
    /// </summary>
    public interface IConnectToPcmoverService
    {
        /// <summary> The service's control interface, calling back <paramref name="callback"/>; null when there is none. </summary>
        IPcmoverControl ConnectToControl(EndpointAddress endpointAddress, IPcmoverControlCallback callback);
    }
}
