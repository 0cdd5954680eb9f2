/*
 * A phase enum whose only member, Idle, is zero and the default.
 */
namespace Elretra.Pcmover.Contracts
{
    public enum ActivityPhase
    {
        Idle
    }
}
