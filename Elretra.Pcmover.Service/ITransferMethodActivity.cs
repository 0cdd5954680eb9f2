using Elretra.Service.TransferMethod;

namespace Elretra.Pcmover.Service
{
  /// <summary>
  /// Interface used to expose the transfer method associated with an operation.
  /// </summary>
  public interface ITransferMethodActivity
  {
    /// <summary>
    /// The transfer method associated with an operation.
    /// </summary>
    ServiceTransferMethod ActivityServiceTransferMethod { get; }
  }
}
