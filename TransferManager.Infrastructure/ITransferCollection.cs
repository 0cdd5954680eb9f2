using System;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// The transfers the computers are in; the shell disposes them when it closes.
    /// </summary>
    public interface ITransferCollection : IDisposable
    {
        /// <summary> True while this program drives a transfer. </summary>
        bool IsDrivingAnyTransfers { get; }
    }
}
