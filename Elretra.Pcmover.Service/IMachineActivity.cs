namespace Elretra.Pcmover.Service
{
  /// <summary>
  /// Interface used to expose the machine associated with an operation.
  /// </summary>
  public interface IMachineActivity
  {
    /// <summary>
    /// The machine associated with an operation.
    /// </summary>
    ServiceMachine ActivityServiceMachine { get; }
  }
}
