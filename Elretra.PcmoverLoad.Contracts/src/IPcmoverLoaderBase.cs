/*
 * Declares the WCF service contract, in the versioned contract namespace, through which callers
 * get loader details, load or unload PCmover, and uninstall the loader.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;

using Elretra.PcmoverLoad.Contracts;

#pragma warning disable 1591


namespace Elretra.PcmoverLoad.Contracts
{
    /// <summary>
    ///     The base service contract of the loader.
    /// </summary>
    [ServiceContract(Namespace = ContractConstants.Namespace)]
    public interface IPcmoverLoaderBase
    {
        [OperationContract]
        LoaderInfo GetLoaderInfo(LoaderInfoFlags flags);

        /// <summary>
        /// The environment is a non-generic IDictionary, the same type as
        /// LoaderInfo.EnvironmentVariables.
        /// </summary>
        [OperationContract]
        LoadResult Load(IDictionary environment);

        [OperationContract]
        LoadResult Unload();

        [OperationContract]
        bool UninstallLoader();
    }
}
