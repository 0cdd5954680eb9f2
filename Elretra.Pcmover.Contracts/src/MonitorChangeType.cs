namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Added is 0, so an unset change type reads as Added.
    /// </summary>
    public enum MonitorChangeType
    {
        Added,
        Deleted,
        Changed,

        /// <summary>Same as Added; New also marks the objects that are listed on registering.</summary>
        Add = Added,
        New = Added,
        /// <summary>Same as Changed.</summary>
        Change = Changed,
        Updated = Changed
    }
}
