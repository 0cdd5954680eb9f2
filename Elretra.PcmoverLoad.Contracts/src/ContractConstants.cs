#pragma warning disable 1591

namespace Elretra.PcmoverLoad.Contracts
{
    /// <summary>
    /// Both sides must compile against the same values here, since the namespace built from them
    /// has to match exactly for calls to bind.
    /// </summary>
    public class ContractConstants
    {
        /// <summary>
        ///     Throw the contract version changes so we are forced to recompile Pcmover Launch with the correct version
        /// </summary>
        public const string ContractVersion = "v2.0041";

        /// <summary>
        ///     The namespace for the PcmoverLauncher contracts
        /// </summary>
        public const string Namespace = "http://elretra.com/services/pcmoverloadercontracts/" + ContractVersion;

        /// <summary>
        ///     The base name for the loader service.  This is the name that must be passed on the command line to the Loader
        ///     service in order for it
        ///     to be recognized as a service that it can use.
        /// </summary>
        public const string BaseNameService = "pcmoverloaderservice";

        /// <summary>
        ///     The base name for the PCmover Loader UI application.  This is the name that the service expects to have to load the
        ///     intermediate
        ///     application (if it is in the search path)
        /// </summary>
        public const string BaseNameUi = "pcmoverloaderui";

        /// <summary>
        /// The name of the contract to load PCmover
        /// </summary>
        public const string LoadContractName = "load";
    }
}
