/*
 * Kind of item, disk or registry; Disk is zero, the default.
 */
namespace Elretra.Pcmover.Contracts
{
    public enum ItemType
    {
        Disk,
        Registry
    }
}
