using System;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverUnified.Contracts;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// A connection to one service of a computer; Dispose closes it.
    /// </summary>
    public interface IServiceConnection : IDisposable
    {
        bool IsOpen { get; }

        void Close();
    }

    public interface IPcmoverLoaderConnection : IServiceConnection
    {
        IPcmoverLoaderBase LoaderInterface { get; }
    }

    public interface IPcmoverQueryConnection : IServiceConnection
    {
        IPcmoverQuery QueryInterface { get; }
    }

    public interface IPcmoverMonitorConnection : IServiceConnection
    {
        IPcmoverMonitor MonitorInterface { get; }
    }

    /// <summary> One channel for the query, monitor and control interfaces of the PCmover service. </summary>
    public interface IPcmoverControlConnection : IServiceConnection
    {
        IPcmoverQuery QueryInterface { get; }

        IPcmoverMonitor MonitorInterface { get; }

        IPcmoverControl ControlInterface { get; }

        string HostName { get; }
    }

    public interface IDownloadMonitorConnection : IServiceConnection
    {
        IDownloadMonitor MonitorInterface { get; }

        IDownloadQuery QueryInterface { get; }
    }

    /// <summary> The unified service's one channel, for every service it passes calls on to. </summary>
    public interface IPcmoverUnifiedConnection : IServiceConnection
    {
        string HostName { get; }

        IPcmoverUnified UnifiedInterface { get; }
    }
}
