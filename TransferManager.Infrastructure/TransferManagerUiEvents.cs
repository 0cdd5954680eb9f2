using Prism.Events;

namespace TransferManager.Infrastructure.UiEvents
{
    /// <summary> The user is logged on: the computer list may be filled. </summary>
    public class IsAuthenticated : PubSubEvent
    {
    }

    /// <summary> The computer list reads the known computers. </summary>
    public class PopulateComputerList : PubSubEvent
    {
    }

    public class ShowPolicyEditorRegion : PubSubEvent<bool>
    {
    }

    public class ShowServicesRegion : PubSubEvent<bool>
    {
    }

    public class ShowTransferConfiguration : PubSubEvent<bool>
    {
    }

    public class ShowPcmDetail : PubSubEvent<bool>
    {
    }

    /// <summary> The reports of the transfer in this folder are to be shown. </summary>
    public class ShowReports : PubSubEvent<string>
    {
    }

    /// <summary> A policy is to be picked; the payload is the current one's path. </summary>
    public class PolicyRequested : PubSubEvent<string>
    {
    }

    /// <summary> The policy picked; null when the pick was cancelled. </summary>
    public class PolicySelected : PubSubEvent<PolicyFileName>
    {
    }

    /// <summary> The transfer tab of this title was selected. </summary>
    public class TransferTabChanged : PubSubEvent<string>
    {
    }
}
