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
    Failure,

    /// <summary>Same as Idle: created and waiting to start.</summary>
    Queued = Idle,
    IdleState = Idle,
    /// <summary>Same as Active: running.</summary>
    Working = Active,
    ActiveState = Active,
    /// <summary>Same as CancelPending: a cancel was asked for and the activity has not ended yet.</summary>
    Cancelling = CancelPending,
    /// <summary>Same as Success: ended without error.</summary>
    Completed = Success,
    SuccessState = Success,
    /// <summary>Same as Failure: ended with an error or a cancel.</summary>
    Failed = Failure,
    FailureState = Failure
  }

  /// <summary>
  /// Tests on <see cref="ActivityState"/> that hold for every name of a state.
  /// </summary>
  public static class ActivityStateExtensions
  {
    /// <summary>
    /// True while the activity works: Active, or CancelPending until the cancel takes effect. Idle
    /// has not started yet, and CreationFailed, Success and Failure have ended.
    /// </summary>
    public static bool IsRunning(this ActivityState state) =>
      state == ActivityState.Active || state == ActivityState.CancelPending;
  }
}
