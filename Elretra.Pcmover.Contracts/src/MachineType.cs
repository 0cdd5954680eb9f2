namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Unknown is 0, the default for an unset machine type.
    /// </summary>
    public enum MachineType
    {
        Unknown,
        This,
        Image,
        Snapshot,
        Any,

        /// <summary>Same as This: the machine the service runs on.</summary>
        Source = This,
        LocalMachine = This
    }
}
