/*
 * Outcome of a serial number check; Unknown, zero, is the default.
 */
namespace Elretra.Pcmover.Contracts
{
  public enum SerialNumberInfoResult
  {
    Unknown,
    NotInitialized,
    InternetAccessProblem,
    InvalidSerialNumber,
    ValidSerialNumber,
    IsValidationCode
  }
}
