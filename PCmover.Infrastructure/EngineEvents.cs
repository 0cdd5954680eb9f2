using Elretra.Pcmover.Contracts;
using Prism.Events;

namespace PCmover.Infrastructure.EngineEvents
{
    /// <summary> A machine the engine can connect to changed its status. </summary>
    public class ConnectableMachineStatusEvent : PubSubEvent<ConnectableMachine>
    {
    }

    /// <summary> The progress of this machine's app inventory. </summary>
    public class ThisMachineAppInventoryProgressChanged : PubSubEvent<ProgressInfo>
    {
    }

    /// <summary> The engine generated the transfer's reports into this folder. </summary>
    public class ReportsGenerated : PubSubEvent<string>
    {
    }
}
