using System.ServiceModel;
using Elretra.Service.Contracts;

namespace Elretra.PcmoverUnified.Contracts
{
    /// <summary>
    /// The unified service's own operations: which local services it can reach, and the
    /// subscription to changes of that set.
    /// </summary>
    [ServiceContract(Namespace = "http://elretra.com/services/unifiedcontracts/v2.0041", CallbackContract = typeof(IPcmoverUnifiedCallback), SessionMode = SessionMode.Required)]
    public interface ITopUnified
    {
        [OperationContract]
        void ConfigureMonitorCallbacksUnified(CallbackState monitorCallbackState);

        [OperationContract]
        AvailablePcmoverContracts GetAvailableContracts();
    }
}
