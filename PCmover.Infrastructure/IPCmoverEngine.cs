using System.Threading.Tasks;

namespace PCmover.Infrastructure
{
    /// <summary>
    /// The wizard's engine: its connection to the PCmover service it drives.
    /// </summary>
    public interface IPCmoverEngine
    {
        /// <summary> True while the service's computer restarts, so the engine is to connect again. </summary>
        bool IsRebooting { get; }

        /// <summary> Connects to the PCmover service; true when connected. </summary>
        Task<bool> ConnectToPcmoverServiceAsync();
    }
}
