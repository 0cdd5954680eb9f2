using System.Collections.Generic;

using Elretra.Service.TransferMethod;

namespace Elretra.Pcmover.Service
{
  /// <summary>
  /// Interface used to expose the collection of transfer methods associated with an operation.
  /// </summary>
  public interface ITransferMethodsActivity
  {
    /// <summary>
    /// The transfer methods associated with an operation.
    /// </summary>
    IEnumerable<ServiceTransferMethod> ActivityServiceTransferMethods { get; }
  }
}
