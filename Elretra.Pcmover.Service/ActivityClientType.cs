namespace Elretra.Pcmover.Service
{
    /// <summary>
    /// Identifies intended creator and creation method for the activity.
    /// </summary>
    public enum ActivityClientType
    {
        /// <summary>
        /// Activity to do app inventory for this machine.
        /// </summary>
        ThisMachineAppInventory,
        /// <summary>
        /// Activity to do app inventory for a machine loaded from a van.
        /// </summary>
        ImageMachineAppInventory,
        /// <summary>
        /// Activity to discover a connectable machine.
        /// </summary>
        Discovery,
        /// <summary>
        /// Activity to get a snapshot from a selected discovered connectable machine.
        /// </summary>
        GetSnapshot,
        /// <summary>
        /// Activity to get a snapshot from a machine that does not use explicit discovery.
        /// </summary>
        AnyGetSnapshot,
        /// <summary>
        /// Activity to get a snapshot from a loaded van.
        /// </summary>
        ImageGetSnapshot,
        /// <summary>
        /// Activity to expand a snapshot into a machine.
        /// </summary>
        ExpandSnapshot,
        /// <summary>
        /// Activity to build change lists.
        /// </summary>
        BuildChangeLists,
        /// <summary>
        /// Activity to transfer data between machines.
        /// </summary>
        Transfer,
        /// <summary>
        /// Activity to generate reports.
        /// </summary>
        GenerateReports,
        /// <summary>
        /// Activity to undo a transfer.
        /// </summary>
        Undo,
        /// <summary>
        /// Activity to transfer data to a van.
        /// </summary>
        SaveMovingVan,
        /// <summary>
        /// Activity to connect to another machine for a transfer.
        /// </summary>
        Listen        
    }
}
