using System.ServiceModel;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;

namespace Elretra.PcmoverUnified.Contracts
{
    /// <summary>
    /// Every event of the PCmover and download services, and the changes of the set of services
    /// that the unified service can reach.
    /// </summary>
    public interface IPcmoverUnifiedCallback : IPcmoverControlCallback, IDownloadControlCallback
    {
        [OperationContract(IsOneWay = true)]
        void AvailableContractsChanged(AvailablePcmoverContracts availableContracts);
    }
}
