namespace Elretra.PcmoverUnified.Contracts
{
    /// <summary>
    /// What a client hears of the unified service's own operations: the set of services it can
    /// reach has changed. <see cref="IPcmoverUnifiedCallback"/> carries the event; a client passes
    /// it on to this.
    /// </summary>
    public interface ITopUnifiedCallback
    {
        void AvailableContractsChanged(AvailablePcmoverContracts availableContracts);
    }
}
