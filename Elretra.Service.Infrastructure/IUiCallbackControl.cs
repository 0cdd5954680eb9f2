namespace Elretra.Service.Infrastructure
{
  /// <summary>
  /// Enable and disable the UI callback on an object.
  /// <remarks>
  /// Used to control callback behavior via configuration.
  /// </remarks>
  /// </summary>
  public interface IUiCallbackControl
  {
    /// <summary>
    /// When false, calls to <see cref="ServiceFactory.SendUiCallback"/> will not be sent.
    /// </summary>
    bool CanSendUiCallback { get; }

    /// <summary>
    /// When true, the associated class must get answers for UI callbacks 'locally' without
    /// actually sending them to the UI (and waiting).
    /// </summary>
    bool UseDefaultUiResponse { get; }
  }
}
