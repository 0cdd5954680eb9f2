// Stand-in for WizardParameters of the PCmover wizard (WizardModule), which is not rebuilt: the
// parameters the transfer manager's ControlTransfer module starts a wizard with.
using System.ServiceModel;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using PCmover.Infrastructure;

namespace WizardModule
{
    /// <summary>
    /// What a wizard in a transfer's tab starts with: the PCmover service it drives and how to reach
    /// it, the policy and the licence data, the old computer of a two-computer transfer, and the
    /// folders for its log and reports.
    /// </summary>
    public class WizardParameters
    {
        public bool CompactUI { get; set; }

        /// <summary> The control (else unified) endpoint of the PCmover service. </summary>
        public EndpointAddress PcmoverServiceAddress { get; set; }

        /// <summary> Opens the control channel to <see cref="PcmoverServiceAddress"/>; null when the host has none. </summary>
        public IConnectToPcmoverService ConnectToPcmoverService { get; set; }

        public bool DisableRecord { get; set; }

        public bool Newpol { get; set; }

        public PolicyInfo PolicyInfo { get; set; }

        /// <summary> The serial number and e-mail of the licence. </summary>
        public AuthorizationRequestData AuthInfo { get; set; }

        /// <summary> The environment variables of the service's computer; null when unknown. </summary>
        public EnvLookup ServiceEnvironment { get; set; }

        public string ConnectionId { get; set; }

        /// <summary> True for a transfer on one computer; null when not said. </summary>
        public bool? SingleMachineMode { get; set; }

        /// <summary> The old computer's machine name, host name and certificate, in a two-computer transfer. </summary>
        public string Source { get; set; }

        public string SourceAddress { get; set; }

        public string SourceCertificate { get; set; }

        /// <summary> The new computer's host name, in a two-computer transfer. </summary>
        public string DestAddress { get; set; }

        public string LogFolder { get; set; }

        public string ReportFolder { get; set; }
    }
}
