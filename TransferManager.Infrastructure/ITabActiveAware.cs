namespace TransferManager.Infrastructure
{
    /// <summary>
    /// A view or view model in a tab, told whether its tab is the selected one.
    /// </summary>
    public interface ITabActiveAware
    {
        bool IsActive { get; set; }
    }
}
