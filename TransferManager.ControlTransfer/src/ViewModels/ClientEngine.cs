/*
 * A client engine that takes control of the PCmover service, initializes it, and starts the old
 * machine's app inventory, discovery and listen activities. When IsResuming is set, it resumes
 * activities found in saved service data and creates new ones otherwise. ConnectToControlAsync
 * wires a local event aggregator so that monitor activity updates, progress and machine status
 * reach this class, and activity changes are passed on to ActivityClients. Machine status events
 * are filtered against one tracked transfer method handle, which AttemptReverseConnection creates
 * and which is deleted and set back to zero when the connection fails, is rejected or ends.
 * InitializePcmover has to run before StartInitialOldMachineActivities, because the activities use
 * ThisMachine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.ClientEngine;
using static TransferManager.Infrastructure.PcmServiceEvents;
using Prism.Events;
using Elretra.Tools.Helpers;
using WizardModule;
using TransferManager.PcmMonitors.Computers;
using Contracts = Elretra.Pcmover.Contracts;
using ClientEngine = Elretra.Pcmover.ClientEngine;
using TransferManager.Infrastructure;

namespace TransferManager.ControlTransfer.ViewModels
{
    public class ClientEngine : PcmMonitorClientEngine
    {
        public string TransferId { get; set; }

        /// <summary>
        /// Handle of the transfer method created by AttemptReverseConnection; zero means none is
        /// held. OnMachineStatus drops events whose handle differs from it.
        /// </summary>
        private int _transferMethodHandle;
        /// <summary>
        /// StartDiscovery creates discovery transfer methods only while this is null, and fills it
        /// from the saved activity when resuming.
        /// </summary>
        private IEnumerable<int> _discoveryTransferMethodHandles;
        /// <summary>
        /// Replaced on each StartListen call, whether it resumes or creates new methods.
        /// </summary>
        private IEnumerable<int> _listenTransferMethodHandles;

        public ClientEngine(PcmMonitor mon, LlTraceSource ts) : base(mon, ts)
        {

        }

        public Task<ConnectToPcmoverResultInfo> ConnectToControlAsync()
        {
            // The aggregator is local and passed only to the callback built below, so these three
            // handlers hear the events that callback publishes.
            var ea = new EventAggregator();
            ea.GetEvent<MonitorActivityChanged>().Subscribe(OnActivityChanged);
            ea.GetEvent<MonitorProgress>().Subscribe(OnProgress);
            ea.GetEvent<PCmover.Infrastructure.EngineEvents.ConnectableMachineStatusEvent>().Subscribe(OnMachineStatus);
            var pcmoverCallback = new PcmoverControlCallback(this, ea, Ts);


            return ConnectToControlAsync(pcmoverCallback);
        }

        private void OnMachineStatus(ConnectableMachine machine)
        {
            if (machine == null) return;
            // Only status for the transfer method this engine created is handled.
            if (machine.TransferMethodHandle != _transferMethodHandle) return;

            Ts.TraceInformation($"ClientEngine.OnMachineStatus: {machine.Status} for {machine.NetName}");
            switch (machine.Status)
            {
                // On failure the tracked method is deleted and the handle cleared, so later events
                // for it no longer pass the filter.
                case DiscoveredMachineStatus.TransferFailed:
                    {
                        ControlInterface.DeleteTransferMethod(_transferMethodHandle);
                        _transferMethodHandle = 0;
                    }
                    break;
                // The handle is always cleared, but the method is deleted here only when the
                // removed machine has IsOld set.
                case DiscoveredMachineStatus.Removed:
                    {
                        _transferMethodHandle = 0;
                        if (machine.IsOld)
                        {
                            ControlInterface.DeleteTransferMethod(machine.TransferMethodHandle);
                        }
                    }
                    break;

                // In-progress states need no cleanup.
                case DiscoveredMachineStatus.Authenticating:
                case DiscoveredMachineStatus.Connected:
                case DiscoveredMachineStatus.Discovered:
                case DiscoveredMachineStatus.AppsInventoried:
                case DiscoveredMachineStatus.PluginAdded:
                case DiscoveredMachineStatus.Updated:
                case DiscoveredMachineStatus.UpdatedDirected:
                case DiscoveredMachineStatus.Transferring:
                    break;
                // Rejected, redirected and ended states release the transfer method the same way a
                // failure does.
                case DiscoveredMachineStatus.Rejected:
                case DiscoveredMachineStatus.RejectedDirected:
                case DiscoveredMachineStatus.UserDirected:
                case DiscoveredMachineStatus.Ended:
                    ControlInterface.DeleteTransferMethod(_transferMethodHandle);
                    _transferMethodHandle = 0;
                    break;
            }
        }

        /// <summary>
        /// Returns false with errorMessage set when control cannot be taken, InitPcmover fails, or
        /// any step throws. ThisMachine comes from the saved transfer state when resuming and from
        /// the service otherwise.
        /// </summary>
        public bool InitializePcmover(PcmoverEdition edition, PCmover.Infrastructure.PolicyInfo policyInfo, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                Ts.TraceCaller(nameof(BecomeController), nameof(InitializePcmover));
                // Without controller status no further interface calls are made.
                if (!BecomeController())
                {
                    errorMessage = "Cannot become controller";
                    return false;
                }

                Ts.TraceCaller(nameof(InitPcmover), nameof(InitializePcmover));
                if (!InitPcmover(edition, policyInfo, out errorMessage)) return false;
                Ts.TraceCaller(nameof(ControlInterface.GetThisMachine), nameof(InitializePcmover));

                if (IsResuming)
                {
                    // When resuming, ServiceData is cast to PcmoverTransferState. Any other type
                    // throws InvalidCastException, which the catch turns into a false return
                    // carrying that message.
                    ThisMachine = ((PcmoverTransferState) ServiceData).ThisMachine;
                }
                else
                {
                    ThisMachine = ControlInterface.GetThisMachine();
                }

                return true;
            }
            catch (Exception e)
            {
                Ts.TraceException(e, "InitializePcmover");
                errorMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Starts inventory, then discovery, then listen, stopping at the first failure. IsResuming
        /// is cleared only after all three succeed, so after a failure it stays set.
        /// </summary>
        internal bool StartInitialOldMachineActivities()
        {
            Ts.TraceCaller(nameof(StartAppInventory), nameof(StartInitialOldMachineActivities));
            if (!StartAppInventory()) return false;
            Ts.TraceCaller(nameof(StartDiscovery), nameof(StartInitialOldMachineActivities));
            if (!StartDiscovery()) return false;
            Ts.TraceCaller(nameof(StartListen), nameof(StartInitialOldMachineActivities));
            if (!StartListen(null)) return false;
            IsResuming = false;
            return true;
        }

        /// <summary>
        /// When resuming, reuses the saved inventory activity for this machine if it exists and
        /// accepts a full-inventory configuration; otherwise a new full inventory activity is
        /// created. Success means the activity client ends up with a nonzero handle.
        /// </summary>
        private bool StartAppInventory()
        {
            var activityClient = new ActivityClient(this);
            if (IsResuming)
            {
                // ServiceData must be a PcmoverServiceAnalysis here or the cast throws.
                var act = ((PcmoverServiceAnalysis)ServiceData).GetMachineActivity(ActivityType.Inventory, ThisMachine.Handle);
                if (act != null && ControlInterface.ConfigureAppInventoryActivity(act.Handle, AppInventoryAmount.Full))
                {
                    activityClient.Resume(ActivityType.Inventory, act);
                    return true;
                }
            }

            activityClient.Start(ControlInterface.CreateAppInventoryActivity(ThisMachine.Handle, AppInventoryAmount.Full));
            return activityClient.Handle != 0;
        }

        private bool StartDiscovery()
        {
            var activityClient = new ActivityClient(this);
            if (IsResuming)
            {
                // A saved discovery activity is resumed together with its existing transfer method
                // handles, so none are created.
                var act = ((PcmoverServiceAnalysis)ServiceData).GetActivity(ActivityType.Discovery);
                if (act != null)
                {
                    _discoveryTransferMethodHandles = ControlInterface.GetActivityTransferMethodHandles(act.Handle);
                    activityClient.Resume(ActivityType.Discovery, act);
                    return true;
                }
            }

            // Discovery transfer methods are created once per engine; a later non-resuming call
            // reuses handles from an earlier call.
            if (_discoveryTransferMethodHandles == null)
            {
                var discoveryTransferMethods = ControlInterface.GetDiscoveryTransferMethods();
                _discoveryTransferMethodHandles = CreateTransferMethods(discoveryTransferMethods);
                // A null or empty result ends the call before any discovery activity is created.
                if (_discoveryTransferMethodHandles == null || !_discoveryTransferMethodHandles.Any())
                {
                    Ts?.TraceCaller("Cannot create Discovery transfer methods", nameof(StartDiscovery));
                    return false;
                }
            }

            activityClient.Start(
                ControlInterface.CreateDiscoveryActivity(_discoveryTransferMethodHandles, -1, TransferId));
            // A zero handle means the service did not create the activity.
            return activityClient.Handle != 0;
        }

        /// <summary>
        /// Mirrors StartDiscovery, except that transfer methods come from the connection policy and
        /// deleting this activity shuts the engine down.
        /// </summary>
        private bool StartListen(string networkPassword)
        {
            var activityClient = new ActivityClient(this);
            // Shutdown(true) runs once the listen activity has been deleted.
            activityClient.AfterDeletedCallback += (info) => { Shutdown(true); };

            if (IsResuming)
            {
                var act = ((PcmoverServiceAnalysis)ServiceData).GetActivity(ActivityType.Listen);
                if (act != null)
                {
                    _listenTransferMethodHandles = ControlInterface.GetActivityTransferMethodHandles(act.Handle);
                    activityClient.Resume(ActivityType.Listen, act);
                    return true;
                }
            }

            // The LAN flag adds both plain and encrypted Wi-Fi methods and the USB flag adds
            // direct USB. For example, a policy with only USB gives one method, and one with both
            // flags gives three.
            var tms = new List<TransferMethodEnum>();
            var connectPolicy = ControlInterface.GetConnectionPolicyMethods();
            if ((connectPolicy & (ConnectionPolicyMethods.LAN)) != 0)
            {
                tms.Add(TransferMethodEnum.DirectWiFi);
                tms.Add(TransferMethodEnum.WiFiEncrypted);
            }
            if (connectPolicy.HasFlag(ConnectionPolicyMethods.USB))
            {
                tms.Add(TransferMethodEnum.DirectUsb);
            }

            // Unlike discovery, listen handles are created anew on every non-resuming call.
            _listenTransferMethodHandles = CreateTransferMethods(tms, networkPassword);

            activityClient.Start(ControlInterface.CreateListenActivity(_listenTransferMethodHandles, TransferId));
            return activityClient.Handle != 0;
        }

        private void OnActivityChanged(DataChangeInfo<ActivityInfo> activityChange)
        {
            // Only updated activities are passed on; other change types are dropped.
            if (activityChange.Change == MonitorChangeType.Updated)
            {
                ActivityClients.OnActivityInfoChanged(activityChange.Data);
            }
        }

        private void OnProgress(ActivityProgressInfo info)
        {
            ActivityClients.OnProgress(info.ActivityInfo, info.ProgressInfo);
        }

        /// <summary>
        /// Creates one Wi-Fi transfer method, encrypted when bUseSSL is true, attaches it to the
        /// machine and marks it connected. It then either clears IsOld and calls SetDirection, or
        /// registers the machine as a remote for TransferId. If that call fails, the method is
        /// deleted, the handle reset to zero and false returned.
        /// </summary>
        internal bool AttemptReverseConnection(ConnectableMachine machine, bool bSetDirection, bool bUseSSL)
        {
            // Storing the handle here lets later status events for this machine pass the
            // OnMachineStatus filter.
            _transferMethodHandle = ControlInterface.CreateTransferMethod(bUseSSL ? TransferMethodEnum.WiFiEncrypted : TransferMethodEnum.DirectWiFi);
            machine.TransferMethodHandle = _transferMethodHandle;
            machine.Status = DiscoveredMachineStatus.Connected;

            if (bSetDirection)
            {
                machine.IsOld = false;
                // With bSetDirection the machine is treated as the new side, so it is not added as
                // a remote machine.
                if (!ControlInterface.SetDirection(machine))
                {
                    ControlInterface.DeleteTransferMethod(_transferMethodHandle);
                    _transferMethodHandle = 0;
                    return false;
                }
            }
            else if (!ControlInterface.AddRemoteMachine(machine, TransferId, true))
            {
                ControlInterface.DeleteTransferMethod(_transferMethodHandle);
                _transferMethodHandle = 0;
                return false;
            }

            return true;
        }
    }
}
