/*
 * Three levels of counting detail; None, the zero value, is the default.
 */
namespace Elretra.Pcmover.Contracts
{
    public enum CountDetail
    {
        None,
        Top,
        All
    }
}
