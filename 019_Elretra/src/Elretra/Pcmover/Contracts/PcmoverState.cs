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
        rebooting
    }
}
