using System;

namespace Elretra.PcmoverUnified.Contracts
{
    /// <summary>
    /// The local services that the unified service currently knows and can pass calls on to.
    /// </summary>
    [Flags]
    public enum AvailablePcmoverContracts
    {
        None = 0,
        PcmoverLoader = 0x01,
        PcmoverLoaderUi = 0x02,
        PcmoverControl = 0x04,
        DownloadControl = 0x08,

        // The same services under the names other callers use.
        PcmoverService = PcmoverControl,
        Pcmover = PcmoverControl,
        DownloadService = DownloadControl
    }

    public static class AvailablePcmoverContractsExtensions
    {
        /// <summary> True when a loader, the service's or a UI's, is available. </summary>
        public static bool HasLoader(this AvailablePcmoverContracts contracts) =>
            (contracts & (AvailablePcmoverContracts.PcmoverLoader | AvailablePcmoverContracts.PcmoverLoaderUi)) != AvailablePcmoverContracts.None;
    }
}
