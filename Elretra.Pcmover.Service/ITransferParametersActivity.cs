using Elretra.Service.Transfer;
using Elretra.Service.TransferMethod;

namespace Elretra.Pcmover.Service
{
  /// <summary>
  /// Interface used to expose the transfer parameters associated with an operation.
  /// </summary>
  public interface ITransferParametersActivity
  {
    /// <summary>
    /// The transfer method associated with an operation.
    /// </summary>
    ServiceTransferMethod ActivityServiceTransferMethod { get; }

    /// <summary>
    /// The data task for migrating all data from one machine to the other.
    /// </summary>
    ServiceTask ActivityFillServiceTask { get; }

    /// <summary>
    /// Flag indicating whether migration to an image method, which allows subsequent undo.
    /// </summary>
    /// <remarks>
    /// The value WILL be false for transfers to a machine, disk or network.
    /// </remarks>
    bool ActivityAllowUndo { get; }
  }
}
