// Stand-in for PcmoverManager, the in-process migration engine of PcmoverService.dll, which is not
// rebuilt: the members that the engine wrapper (Elretra.Pcmover.Service's PcmoverEngine and its activity clients) calls.
// It keeps its state, this machine, the transfer methods and the activities by the handles it hands
// out, and reports status, activity changes and progress to its monitor callback. It migrates
// nothing: an app inventory finds nothing to add, a discovery finds no machine, no peer reaches a
// listen activity, and it never prompts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Elretra.Pcmover.Contracts;

namespace Elretra.Pcmover.Service
{
    /// <summary>
    /// The engine in process. An app inventory runs on a worker of its own, one depth a step, up to
    /// the depth it is configured for; every other activity runs until it is stopped. A stopped
    /// activity first reports CancelPending, then, from a worker, ends as a Failure.
    /// </summary>
    public class PcmoverManager
    {
        private readonly object _lock = new object();
        private readonly Dictionary<int, object> _handles = new Dictionary<int, object>();
        private readonly Dictionary<int, NetworkTransferMethodInfo> _networkInfos = new Dictionary<int, NetworkTransferMethodInfo>();
        private int _lastHandle;
        private EngineLogData _engineLogData;
        private readonly MachineData _thisMachine;

        public PcmoverManager()
        {
            _thisMachine = Keep(h => new MachineData { Handle = h, Type = MachineType.This, NetName = Environment.MachineName, FriendlyName = Environment.MachineName });
        }

        /// <summary> Told of status, activity changes and progress. </summary>
        public IPcmoverMonitorCallback MonitorCallbacks { get; set; }

        /// <summary> Kept for the prompts, which this stand-in never makes. </summary>
        public IPcmoverControlCallback ControlCallback { get; set; }

        /// <summary> Initialized, whoever asks; the status goes to the monitor callback. </summary>
        public Task<PcmoverState> InitPcmoverApp(WindowsIdentity identity) => Task.FromResult(SetState(PcmoverState.initialized));

        /// <summary> Stops every activity still running and goes back to idle. </summary>
        public Task ShutdownPcmoverAppAsync()
        {
            foreach (var activity in All<Activity>().Where(a => !a.Info.IsDone))
            {
                StopActivity(activity.Info.Handle);
            }
            SetState(PcmoverState.idle);
            return Task.CompletedTask;
        }

        public MachineData GetThisMachine() => _thisMachine;

        /// <summary> No network is used, so there are no figures. </summary>
        public NetworkStatsData GetNetworkStats() => new NetworkStatsData();

        public EngineLogData GetEngineLogData() => _engineLogData;

        public void SetEngineLogData(EngineLogData data) => _engineLogData = data;

        /// <summary> No prompt is ever sent, so no reply is awaited. </summary>
        public void SendCallbackReply(int replyHandle, int reply)
        {
        }

        // Transfer methods

        /// <summary> A network method: this stand-in discovers over the network only. </summary>
        public List<int> CreateDiscoveryTransferMethods() => new List<int> { CreateTransferMethod(TransferMethodEnum.Network) };

        public int CreateTransferMethod(TransferMethodEnum tm) => Keep(h => new TransferMethodData { Handle = h, TransferMethodType = tm }).Handle;

        public bool DeleteTransferMethod(int transferMethodHandle) => Delete<TransferMethodData>(transferMethodHandle);

        /// <summary> Kept for a transfer method it handed out; false for any other handle. </summary>
        public bool SetNetworkTransferMethodInfo(int networkTransferMethodHandle, NetworkTransferMethodInfo info)
        {
            if (Get<TransferMethodData>(networkTransferMethodHandle) == null)
            {
                return false;
            }
            lock (_lock)
            {
                _networkInfos[networkTransferMethodHandle] = info;
            }
            return true;
        }

        /// <summary> The settings last set on the network method. </summary>
        public NetworkTransferMethodInfo GetNetworkTransferMethodInfo(int networkTransferMethodHandle)
        {
            lock (_lock)
            {
                return _networkInfos.TryGetValue(networkTransferMethodHandle, out var info) ? info : null;
            }
        }

        // Activities

        public ActivityInfo CreateAppInventoryActivity(int machineHandle, AppInventoryAmount amount) =>
            NewActivity(ActivityType.AppInventory, null, new AppInventoryStatus { Configuration = amount, Completed = AppInventoryAmount.None });

        /// <summary> Never ends by itself: there is no machine to find, and no timeout is kept. </summary>
        public ActivityInfo CreateDiscoveryActivity(IEnumerable<int> transferMethodHandles, int timeout, string discoveryId) =>
            NewActivity(ActivityType.Discovery, transferMethodHandles, null);

        public ActivityInfo CreateListenActivity(IEnumerable<int> transferMethodHandles, string discoveryId) =>
            NewActivity(ActivityType.Listen, transferMethodHandles, null);

        /// <summary> The transfer methods the activity was created with. </summary>
        public IEnumerable<int> GetActivityTransferMethodHandles(int transferMethodsActivityHandle) =>
            (IEnumerable<int>)Get<Activity>(transferMethodsActivityHandle)?.TransferMethods ?? new int[0];

        /// <summary> A running inventory goes as deep as the new amount; false once it is done. </summary>
        public bool ConfigureAppInventoryActivity(int appInventoryActivityHandle, AppInventoryAmount amount)
        {
            lock (_lock)
            {
                var activity = Get<Activity>(appInventoryActivityHandle);
                if (activity?.Inventory == null || activity.Info.IsDone)
                {
                    return false;
                }
                activity.Inventory.Configuration = amount;
                return true;
            }
        }

        /// <summary> What the inventory is configured for and how deep it got. </summary>
        public AppInventoryStatus GetAppInventoryActivityStatus(int appInventoryActivityHandle)
        {
            lock (_lock)
            {
                var status = Get<Activity>(appInventoryActivityHandle)?.Inventory;
                return status == null ? null : new AppInventoryStatus { Configuration = status.Configuration, Completed = status.Completed };
            }
        }

        /// <summary> An idle activity becomes active; an inventory starts its worker. </summary>
        public ActivityInfo StartActivity(int activityHandle)
        {
            var activity = Get<Activity>(activityHandle);
            if (activity == null)
            {
                return null;
            }
            lock (_lock)
            {
                if (activity.Info.State != ActivityState.Idle)
                {
                    return Copy(activity.Info);
                }
                activity.Info.State = ActivityState.Active;
                activity.Info.StartTimeUtc = DateTime.UtcNow;
            }
            var info = Report(activity);
            if (activity.Inventory != null)
            {
                Task.Run(() => Inventory(activity));
            }
            return info;
        }

        /// <summary> A running activity reports CancelPending now and ends from a worker. </summary>
        public ActivityInfo StopActivity(int activityHandle)
        {
            var activity = Get<Activity>(activityHandle);
            if (activity == null)
            {
                return null;
            }
            lock (_lock)
            {
                if (activity.Info.IsDone || activity.Info.State == ActivityState.CancelPending)
                {
                    return Copy(activity.Info);
                }
                activity.Info.State = ActivityState.CancelPending;
            }
            var info = Report(activity);
            Task.Run(() => End(activity));
            return info;
        }

        /// <summary> One depth a step, each reported as progress, until the configured one or a stop. </summary>
        private void Inventory(Activity activity)
        {
            while (true)
            {
                ProgressInfo progress;
                lock (_lock)
                {
                    var status = activity.Inventory;
                    if (activity.Info.State != ActivityState.Active || status.Completed >= status.Configuration)
                    {
                        break;
                    }
                    status.Completed++;
                    progress = new ProgressInfo { TimeStampUtc = DateTime.UtcNow, Percentage = (ushort)(100 * (int)status.Completed / (int)status.Configuration) };
                }
                MonitorCallbacks?.ActivityProgress(Copy(activity.Info), progress);
            }
            End(activity);
        }

        /// <summary> Done: a Success, or a Failure when it was stopped. Only the first call counts. </summary>
        private void End(Activity activity)
        {
            lock (_lock)
            {
                if (activity.Info.IsDone)
                {
                    return;
                }
                activity.Info.State = activity.Info.State == ActivityState.CancelPending ? ActivityState.Failure : ActivityState.Success;
                activity.Info.EndTimeUtc = DateTime.UtcNow;
                activity.Info.IsDone = true;
            }
            Report(activity);
        }

        private ActivityInfo Report(Activity activity)
        {
            ActivityInfo info;
            lock (_lock)
            {
                info = Copy(activity.Info);
            }
            MonitorCallbacks?.ActivityChanged(info, MonitorChangeType.Changed);
            return info;
        }

        private ActivityInfo NewActivity(ActivityType type, IEnumerable<int> transferMethods, AppInventoryStatus inventory)
        {
            var activity = Keep(h => new Activity
            {
                Info = new ActivityInfo { Handle = h, Type = type, State = ActivityState.Idle },
                TransferMethods = transferMethods?.ToList(),
                Inventory = inventory
            });
            lock (_lock)
            {
                return Copy(activity.Info);
            }
        }

        private PcmoverState SetState(PcmoverState state)
        {
            MonitorCallbacks?.PcmoverStatusChanged(new PcmoverStatusInfo(state, ControlCallback != null, 0));
            return state;
        }

        /// <summary> Each report gets a copy, so that later changes do not alter what was reported. </summary>
        private static ActivityInfo Copy(ActivityInfo a) => new ActivityInfo
        {
            Handle = a.Handle, Type = a.Type, State = a.State, Phase = a.Phase, PhaseString = a.PhaseString,
            FailureReason = a.FailureReason, FailureReasonString = a.FailureReasonString, Message = a.Message,
            StartTimeUtc = a.StartTimeUtc, EndTimeUtc = a.EndTimeUtc, IsDone = a.IsDone
        };

        /// <summary> Hands out the next handle to the item that <paramref name="create"/> makes for it. </summary>
        private T Keep<T>(Func<int, T> create)
        {
            lock (_lock)
            {
                var item = create(++_lastHandle);
                _handles[_lastHandle] = item;
                return item;
            }
        }

        private T Get<T>(int handle) where T : class
        {
            lock (_lock)
            {
                return _handles.TryGetValue(handle, out var item) ? item as T : null;
            }
        }

        private T[] All<T>()
        {
            lock (_lock)
            {
                return _handles.Values.OfType<T>().ToArray();
            }
        }

        private bool Delete<T>(int handle) where T : class
        {
            lock (_lock)
            {
                return Get<T>(handle) != null && _handles.Remove(handle);
            }
        }

        /// <summary> An activity: what it reports, the transfer methods it was given and, for an inventory, its depth. </summary>
        private class Activity
        {
            public ActivityInfo Info;
            public List<int> TransferMethods;
            public AppInventoryStatus Inventory;
        }
    }
}
