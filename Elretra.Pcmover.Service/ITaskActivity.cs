using Elretra.Service.Transfer;

namespace Elretra.Pcmover.Service
{
  /// <summary>
  /// Interface used to expose the Task associated with an operation.
  /// </summary>
  public interface ITaskActivity
  {
    /// <summary>
    /// The Task associated with an operation.
    /// </summary>
    ServiceTask ActivityServiceTask { get; }
  }
}
