/*
 * Machine product type; Workstation is zero, so an unset value reads as Workstation.
 */
namespace Elretra.Pcmover.Contracts
{
    public enum ProductType
    {
        Workstation,
        DomainController,
        Server
    }
}
