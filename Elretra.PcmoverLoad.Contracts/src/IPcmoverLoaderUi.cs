using System.ServiceModel;

namespace Elretra.PcmoverLoad.Contracts
{
    /// <summary>
    ///     The loader contract as served by a loader UI application (such as the remote console).
    /// </summary>
    [ServiceContract(Namespace = ContractConstants.Namespace)]
    public interface IPcmoverLoaderUi : IPcmoverLoaderBase
    {
    }
}
