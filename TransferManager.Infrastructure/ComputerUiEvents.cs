using Prism.Events;

namespace TransferManager.Infrastructure.ComputerUiEvents
{
    /// <summary> Whether the list of computers is to be shown. </summary>
    public class ShowComputerList : PubSubEvent<bool>
    {
    }
}
