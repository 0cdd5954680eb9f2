using System.ServiceModel;

namespace Elretra.PcmoverLoad.Contracts
{
    /// <summary>
    ///     The loader contract as served by the loader Windows service.
    /// </summary>
    [ServiceContract(Namespace = ContractConstants.Namespace)]
    public interface IPcmoverLoaderService : IPcmoverLoaderBase
    {
    }
}
