using PCmover.Infrastructure;
using Prism.Events;

namespace TransferManager.Infrastructure.UiEvents
{
    /// <summary> A policy file was picked to open; null closes the editor. </summary>
    public class FilePicked : PubSubEvent<PolicyFileName>
    {
    }

    /// <summary> A policy was saved to this path: the list reads its folders again and selects it. </summary>
    public class RefreshPolicies : PubSubEvent<string>
    {
    }

    /// <summary> Whether the open policy has unsaved changes. </summary>
    public class IsSaveableChanged : PubSubEvent<bool>
    {
    }

    /// <summary> A tab asks the editor to check again whether the policy can be saved. </summary>
    public class SetIsSaveable : PubSubEvent
    {
    }

    /// <summary> A policy was opened: the tabs show this one. </summary>
    public class PolicyUpdated : PubSubEvent<DefaultPolicy>
    {
    }

    /// <summary> The policy type changed: the tabs compare against these defaults of the new type. </summary>
    public class PolicyTypeChanged : PubSubEvent<DefaultPolicy>
    {
    }

    /// <summary> The UI policy view was navigated to: it shows its tabs. </summary>
    public class ShowUIPolicyTabs : PubSubEvent<bool>
    {
    }

    /// <summary> The engine policy view was navigated to: it shows its tabs. </summary>
    public class ShowEnginePolicyTabs : PubSubEvent
    {
    }

    /// <summary> A tab's changed state changed: the reset commands are queried again. </summary>
    public class OnResetRaiseCanExecuteChanged : PubSubEvent
    {
    }

    /// <summary> The user, e-mail or serial number of the licence page changed. </summary>
    public class RegistrationUpdated : PubSubEvent
    {
    }
}
