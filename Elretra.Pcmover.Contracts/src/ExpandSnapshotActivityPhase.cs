/*
 * Phases of expanding a snapshot; RunningExpansion is another name for Expanding.
 */
namespace Elretra.Pcmover.Contracts
{
  public enum ExpandSnapshotActivityPhase
  {
    Idle,
    Expanding,
    ApplicationDiskSpace,

    RunningExpansion = Expanding
  }
}
