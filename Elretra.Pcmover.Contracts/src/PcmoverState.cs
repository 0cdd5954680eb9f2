namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// idle is 0; the lower-case names appear as they are in ToString output.
    /// </summary>
    public enum PcmoverState
    {
        idle,
        initInProgress,
        initialized,
        initializationFailed,
        shutdownInProgress,
        terminated,
        rebooting,
        /// <summary>Initialized and analysing a transfer.</summary>
        Analysis = 7,
        /// <summary>Initialized and importing on the new machine.</summary>
        Import = 8,
        /// <summary>Initialized and listening for the other machine.</summary>
        Listening = 9,
        /// <summary>Initialized and transferring.</summary>
        Transfer = 10,

        // The names below share the values above. ToString may give any name of a value; WCF
        // writes the first declared one, so the lower-case names still go over the wire.
        /// <summary>Same as idle: running but not initialized, so InitPcmoverApp may be called.</summary>
        Idle = idle,
        Stopped = idle,
        NotRunning = idle,
        Initializing = initInProgress,
        Starting = initInProgress,
        /// <summary>Same as initialized: ready for activities.</summary>
        Initialized = initialized,
        Active = initialized,
        Running = initialized,
        InitializationFailed = initializationFailed,
        ShuttingDown = shutdownInProgress,
        Shutdown = shutdownInProgress,
        /// <summary>Same as terminated: the PCmover process ends, so the loader has to be watched.</summary>
        Terminating = terminated,
        Unloaded = terminated,
        Rebooting = rebooting
    }

    /// <summary>
    /// Tests on <see cref="PcmoverState"/> that hold for every name of a state.
    /// </summary>
    public static class PcmoverStateExtensions
    {
        /// <summary>
        /// True while PCmover is initialized: initialized itself, or busy in Analysis, Import,
        /// Listening or Transfer. Not while idle, starting, failed, shutting down, terminated or
        /// rebooting.
        /// </summary>
        public static bool IsActive(this PcmoverState state)
        {
            switch (state)
            {
                case PcmoverState.initialized:
                case PcmoverState.Analysis:
                case PcmoverState.Import:
                case PcmoverState.Listening:
                case PcmoverState.Transfer:
                    return true;
                default:
                    return false;
            }
        }
    }
}
