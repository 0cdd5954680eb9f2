namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Transfer is 0 and the default; each member is the action of the PcmTaskType at the same
    /// place (Fill, Customize, NewComputerSetup).
    /// </summary>
    public enum TaskAction
    {
        Transfer,
        Customize,
        NewComputerSetup
    }
}
