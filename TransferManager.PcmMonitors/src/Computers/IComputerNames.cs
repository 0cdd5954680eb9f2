using System;
using TransferManager.Infrastructure;

namespace TransferManager.PcmMonitors.Computers
{
    /// <summary>
    /// The names by which a computer is known.
    /// </summary>
    public interface IComputerNames
    {
        /// <summary>
        /// The name monitors are matched and compared by in the collection.
        /// </summary>
        String HostName { get; }
        /// <summary>
        /// Not unique: more than one monitor can report the same machine name.
        /// </summary>
        String MachineName { get; }
        String DisplayName { get; }
    }
}
