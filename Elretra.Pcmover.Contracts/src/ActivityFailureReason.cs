/*
 * Reasons an activity failed; None is zero, so an unset value means no failure.
 */
namespace Elretra.Pcmover.Contracts
{
  public enum ActivityFailureReason
  {
    None,
    Unknown,
    Cancelled,
    Exception,
    ActivitySpecific
  }
}
