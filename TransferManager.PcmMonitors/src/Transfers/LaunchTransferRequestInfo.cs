/*
 * Carries the machines, authorization data and policy for a LaunchTransferRequest event.
 */
using Elretra.Pcmover.Contracts;
using PCmover.Infrastructure;

namespace TransferManager.PcmMonitors.Transfers
{
    public class LaunchTransferRequestInfo
    {
        public TransferMonitors Machines { get; set; }
        public AuthorizationRequestData AuthInfo { get; set; }
        public PolicyInfo PolicyInfo { get; set; }
    }
}
