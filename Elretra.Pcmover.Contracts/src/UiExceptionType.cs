/*
 * Category passed as uxt to uiDisplaySaveLoadException; Unknown is zero.
 */
namespace Elretra.Pcmover.Contracts
{
  public enum UiExceptionType
  {
    Unknown,
    Archive,
    Network,
    File,
    Internal
  }
}
