using Elretra.Pcmover.ClientEngine;
using Prism.Events;

namespace PCmover.Infrastructure.Events
{
    // The events of the PCmover wizard, on the event aggregator of its session (a transfer's tab).

    /// <summary> The host asks the wizard to end, leaving the engine running or stopping it. </summary>
    public class ProcessShutdownRequest : PubSubEvent<ShutdownEventArgs>
    {
    }

    /// <summary> The wizard has ended its session; the host closes it. </summary>
    public class ShutdownEvent : PubSubEvent
    {
    }

    /// <summary> The computer of that host name has lost its endpoints. </summary>
    public class MachineDisappeared : PubSubEvent<string>
    {
    }

    /// <summary> The wizard asks the old computer to connect back to the new one. </summary>
    public class RequestReverseConnection : PubSubEvent<ReverseConnectionArgs>
    {
    }

    /// <summary> The wizard's title. </summary>
    public class UpdateTitle : PubSubEvent<string>
    {
    }

    /// <summary> The program's title. </summary>
    public class UpdateProgramTitle : PubSubEvent<string>
    {
    }

    /// <summary> The program's version against the latest. </summary>
    public class IsLatestVersionEvent : PubSubEvent<VersionInfo>
    {
    }

    public class MigrationDefinitionChange : PubSubEvent<bool>
    {
    }

    public class BlackoutWindow : PubSubEvent<bool>
    {
    }

    /// <summary> This machine's app inventory is complete. </summary>
    public class ThisMachineAppInventoryCompleteEvent : PubSubEvent
    {
    }

    /// <summary> The wizard shows its overlay popup. </summary>
    public class ShowOverlayPopup : PubSubEvent<OverlayPopupArgs>
    {
    }

    /// <summary> The wizard closes its overlay popup. </summary>
    public class CloseOverlayPopup : PubSubEvent
    {
    }

    /// <summary> The host resolves and shows the overlay popup. </summary>
    public class ShowOverlayPopupResolve : PubSubEvent<OverlayPopupResolveArgs>
    {
    }

    public class SSLInfoChanged : PubSubEvent
    {
    }

    /// <summary> Whether the SSL icon shows. </summary>
    public class ShowSSLIcon : PubSubEvent<bool>
    {
    }

    public class PolicyChangeSimMode : PubSubEvent<bool>
    {
    }

    public class CheckUserModeRestrictions : PubSubEvent
    {
    }

    /// <summary> The wizard's engine is initialized; the payload is the service's data. </summary>
    public class EngineInitializedEvent : PubSubEvent<PcmoverServiceData>
    {
    }

    public class NoLocalEvent : PubSubEvent
    {
    }

    public class PreviousInstanceShuttingDown : PubSubEvent
    {
    }

    /// <summary> The policy the wizard runs with. </summary>
    public class PolicyInitialized : PubSubEvent<DefaultPolicy>
    {
    }

    /// <summary> The transfer's state changed, for example to its end. </summary>
    public class TransferStateChanged : PubSubEvent<TransferStateEnum>
    {
    }
}
