using System.ServiceModel;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;

namespace Elretra.PcmoverUnified.Contracts
{
    /// <summary>
    /// One endpoint for the loader, PCmover and download services of a computer, which the
    /// unified service passes on to whichever of them it has found.
    /// </summary>
    [ServiceContract(Namespace = "http://elretra.com/services/unifiedcontracts/v2.0041", CallbackContract = typeof(IPcmoverUnifiedCallback), SessionMode = SessionMode.Required)]
    public interface IPcmoverUnified : ITopUnified, IPcmoverControl, IPcmoverMonitor, IPcmoverQuery,
        IDownloadControl, IDownloadMonitor, IDownloadQuery, IPcmoverLoaderBase
    {
    }
}
