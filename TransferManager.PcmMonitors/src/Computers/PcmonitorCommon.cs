using TransferManager.Infrastructure;

namespace TransferManager.PcmMonitors.Computers
{
    /// <summary>
    /// Results of loading the pcmover endpoint when it has variable security loading.
    /// </summary>
    public enum LoadPcmoverResult
    {
        /// <summary>
        /// Pcmover service ready to be used.
        /// </summary>
        PcmoverAvailable,
        /// <summary>
        /// Could not connect to the service address
        /// </summary>
        CouldNotConnectToLoader,
        /// <summary>
        /// The load process (if required) failed internally within pcmover.
        /// </summary>
        LoadFailed,
        /// <summary>
        /// The Pcmover service could not be connected to, perhaps because it was unloaded after we
        /// connected and tried to issue a command.
        /// </summary>
        EndpointNotFound,

        // The same result under the names other callers use.
        Success = PcmoverAvailable,
        Loaded = PcmoverAvailable
    }

    /// <summary>
    /// Results of issuing commands to a PCmover machine. 
    /// </summary>
    public enum IssueCommandsResult
    {
        /// <summary>
        /// Success issuing commands (files transfered as needed)
        /// </summary>
        Success,
        /// <summary>
        /// The computer could not be connected to (machine off, network error, permissions, etc)
        /// </summary>
        CannotConnect,
        /// <summary>
        /// We were unable to connect to the PCmover service due to security level and were also unable to bootstrap the service
        /// to a more acccessible level.
        /// </summary>
        CannotControl,
        // could not get the folders to transfer
        UnexpectedException,
        // could not issue commands successfully
        CommandFailed,

        // The same result under the name another caller uses.
        Succeeded = Success

    }
}
