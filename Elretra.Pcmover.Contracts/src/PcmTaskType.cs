namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Fill is 0, so an unset task type reads as Fill; a task summary reports every type other
    /// than Customize and NewComputerSetup as a Transfer.
    /// </summary>
    public enum PcmTaskType
    {
        /// <summary>The task that fills the new machine: a transfer.</summary>
        Fill,
        Customize,
        NewComputerSetup
    }
}
