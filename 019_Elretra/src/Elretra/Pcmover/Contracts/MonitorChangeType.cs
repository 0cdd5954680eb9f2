namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Added is 0, so an unset change type reads as Added.
    /// </summary>
    public enum MonitorChangeType
    {
        Added,
        Deleted,
        Changed
    }
}
