/*
 * Why an activity was not created; zero is EngineNotInitialized, not a none value.
 */
namespace Elretra.Pcmover.Contracts
{
  public enum CreationFailedReason
  {
    EngineNotInitialized,
    SingletonActivityActive,
    InvalidParameter,
    Exception,
    ActivityError
  }
}
