using Elretra.Pcmover.Contracts;

namespace Elretra.Pcmover.ClientEngine
{
    /// <summary>
    /// A client that controls the PCmover service of one host.
    /// </summary>
    public interface IPcmoverController
    {
        /// <summary> The control interface of the service; null while not connected. </summary>
        IPcmoverControl ControlInterface { get; }

        string HostName { get; }
    }
}
