/*
 * Account kind; None is last (3), so zero means Administrator.
 */
namespace Elretra.Pcmover.Contracts
{
    public enum UserType
    {
        Administrator,
        Standard,
        Guest,
        None
    }
}
