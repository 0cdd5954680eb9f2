/*
 * Service-side transfer method types. The network variant holds a NetworkTransferMethodInfo, whose
 * Target names the machine to connect to.
 */
using System.CodeDom;
using Elretra.Pcmover.Contracts;

namespace TransferManager.MockServices
{
    public class ServiceTransferMethodData : TransferMethodData
    {
        public ServiceTransferMethodData()
        {
        }
    }

    public class ServiceNetworkTransferMethodData : ServiceTransferMethodData
    {
        internal NetworkTransferMethodInfo NetworkTransferMethod { get; set; }

        public ServiceNetworkTransferMethodData(NetworkTransferMethodInfo ntmi = null)
        {
            // A null argument gets an empty info object, so code that reads
            // NetworkTransferMethod.Target never finds the info itself null.
            NetworkTransferMethod = ntmi ?? new NetworkTransferMethodInfo();
        }
    }
}
