/*
 * What to do with an item in a transfer; NoAction is zero.
 */
namespace Elretra.Pcmover.Contracts
{
  public enum TransferAction
  {
    NoAction,
    Ignore,
    Copy,
    CopyIfNeeded,
    Delete
  }
}
