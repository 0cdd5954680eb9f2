using System;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// The monitors of the computers found; the shell disposes them when it closes.
    /// </summary>
    public interface IPcmMonitorCollection : IDisposable
    {
    }
}
