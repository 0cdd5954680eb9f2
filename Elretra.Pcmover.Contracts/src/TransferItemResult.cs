/*
 * Outcome for each transferred item; Succeeded is zero, the default value.
 */
namespace Elretra.Pcmover.Contracts
{
  public enum TransferItemResult
  {
    Succeeded,
    Failed,
    NotTransferred
  }
}
