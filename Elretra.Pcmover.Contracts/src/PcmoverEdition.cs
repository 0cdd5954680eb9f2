/*
 * Editions are numbered in order from zero with no explicit values, so inserting a member
 * renumbers every later one.
 */
namespace Elretra.Pcmover.Contracts
{
    public enum PcmoverEdition
    {
        Pro,
        Enterprise,
        Home,
        Express,
        OemPro,
        OemExpress,
        AosBusiness,
        Netbook,
        Business,
        Agent,
        Light,
        ImageAssistant,
        PcRelocator,
        Free,
        Xp,
        ProfileMigrator,
        EnterpriseGov
    }
}
