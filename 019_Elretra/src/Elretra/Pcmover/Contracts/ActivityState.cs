namespace Elretra.Pcmover.Contracts
{
  /// <summary>
  /// CreationFailed is 0, so default(ActivityState) is CreationFailed, not Idle.
  /// </summary>
  public enum ActivityState
  {
    CreationFailed,
    Idle,
    Active,
    CancelPending,
    Success,
    Failure
  }
}
