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
        Any
    }
}
