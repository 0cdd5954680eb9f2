/*
 * Simulates the service on one computer with in-memory state: run state, the attached controller
 * callback, and handle-numbered collections of machines, tasks, transfer methods, activities and
 * pending callback replies. Changing the state or the controller pushes a fresh status snapshot to
 * monitor listeners, and the Add/Remove helpers register items in their handle managers before
 * announcing them with Added or Deleted notices. The constructor registers the computer's own
 * machine as the source. FreePcmoverObjects tears the collections down in a fixed order and resets
 * the initialization data.
 */
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;
using Elretra.Service.Infrastructure;
using Elretra.Tools.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TransferManager.MockServices
{
    public class MockPcmoverService : IDisposable, IUiCallbackControl
    {
        private IPcmoverControlCallback _controlCallback;
        /// <summary>
        /// Assigning a different callback publishes a new status, because StatusInfo reports
        /// whether a controller is attached; ClearController's null assignment therefore notifies
        /// monitors too.
        /// </summary>
        internal IPcmoverControlCallback ControlCallback
        {
            get { return _controlCallback; }
            set
            {
                if (_controlCallback != value)
                {
                    _controlCallback = value;
                    NotifyStatusInfoChanged();
                }
            }
        }
        /// <summary>
        /// Built anew on each read from State, controller presence and the number of pending
        /// callback replies, so it always reflects the current values rather than a stored copy.
        /// </summary>
        public PcmoverStatusInfo StatusInfo => new PcmoverStatusInfo(State, ControlCallback != null, CallbackReplies.Count);

        private PcmoverState _state;
        /// <summary>
        /// Traces and notifies only on a real change; assigning the current value again is silent.
        /// </summary>
        internal PcmoverState State
        {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    _state = value;
                    Ts.TraceInformation(string.Format("PcmoverState: {0}", value));
                    NotifyStatusInfoChanged();
                }
            }
        }
        private Elretra.Service.Contracts.CallbackState _controlCallbackState;
        /// <summary>
        /// Unlike the two setters above, a change here sends no monitor notice; it only refreshes
        /// every pending callback reply.
        /// </summary>
        internal Elretra.Service.Contracts.CallbackState ControlCallbackState
        {
            get { return _controlCallbackState; }
            set
            {
                if (_controlCallbackState == value)
                {
                    return;
                }

                _controlCallbackState = value;
                CallbackReplies.CallForEach(reply => reply.Refresh());
            }
        }

        /// <summary>
        /// Needs all three: callback state Active, a controller attached, and the service Listening
        /// or Transferring.
        /// </summary>
        public bool CanSendUiCallback
        {
            get
            {
                return (ControlCallbackState == CallbackState.Active && ControlCallback != null
                    && (State == PcmoverState.Listening || State == PcmoverState.Transfer));
            }
        }

        /// <summary>
        /// Not the inverse of CanSendUiCallback. With callback state Active, a controller attached
        /// and state Listening, both are true. In Transfer with Active state but no controller,
        /// both are false.
        /// </summary>
        public bool UseDefaultUiResponse
        {
            get { return (ControlCallbackState == CallbackState.Inactive || State != PcmoverState.Transfer); }
        }

        internal InitPcmoverData InitData { get; set; }
        /// <summary>
        /// Follows InitData, so FreePcmoverObjects' reset of InitData makes this false again.
        /// </summary>
        internal bool IsPcmoverInitialized => InitData != null;
        internal string Policy { get; set; }

        public HandleManager<MachineData> ServiceMachines { get; } = new HandleManager<MachineData>(10001);
        public HandleManager<ServiceTask> ServiceTasks { get; } = new HandleManager<ServiceTask>(20001);
        public HandleManager<ServiceTransferMethodData> TransferMethods { get; } = new HandleManager<ServiceTransferMethodData>(30001);
        public HandleManager<ServiceActivity> Activities { get; } = new HandleManager<ServiceActivity>(40001);

        /// <summary>
        /// Used to wait on a callback - for example if we send a UI callback we need to know when to move on (as the next command may arrive inside the callback)
        /// </summary>
        public HandleManager<CallbackReply> CallbackReplies { get; } = new HandleManager<CallbackReply>(50001);

        /// <summary>
        /// Set once by the constructor and nulled by FreePcmoverObjects; nothing in this class sets
        /// it again.
        /// </summary>
        public MachineData ThisMachine { get; private set; }
        internal AppInventoryAmount AmountCompleted { get; set; }

        /// <summary>
        /// Held by ClearController so the callback and the session are cleared together.
        /// </summary>
        internal object ControllerLock { get; } = new object();
        internal string ControllerSession { get; set; }
        internal System.Version Version { get; } = new Version(11, 2, 1013, 0);
        internal string Language { get; set; } = "ENG";
        internal string Country { get; set; } = "US";
        internal MockComputer Computer { get; }

        //collection of properties, name and value
        internal Dictionary<string, string> ControllerProperties { get; } = new Dictionary<string, string>();
        internal Dictionary<string, string> PublicProperties { get; } = new Dictionary<string, string>();


        public LlTraceSource Ts { get; }

        public MonitorCallbackManager<IPcmoverMonitorCallback> MonitorCallbackManager { get; }

        /// <summary>
        /// The trace source is shared with the owning computer. The computer's machine is marked as
        /// the source, and the handle the manager returns is written back onto that same object.
        /// Unlike AddMachine, no Added notice is sent.
        /// </summary>
        public MockPcmoverService(MockComputer computer)
        {
            Computer = computer;
            Ts = Computer.Ts;
            MonitorCallbackManager = new MonitorCallbackManager<IPcmoverMonitorCallback>(Ts);

            //Create a MachineData for this computer and assign it a unique handle
            var thisMachine = Computer.ThisMachine;
            thisMachine.Type = MachineType.Source;
            thisMachine.Handle = ServiceMachines.Add(thisMachine);
            ThisMachine = thisMachine;
        }
        public void Dispose()
        {
        }

        internal void CallMonitorCallbacks(Action<IPcmoverMonitorCallback> func, bool isProgress = false)
        {
            // The manager calls the listeners on the thread pool, each in the order of the
            // notices, so the caller never blocks on a slow listener.
            MonitorCallbackManager.Call(func, isProgress);
        }

        public void NotifyStatusInfoChanged()
        {
            // The snapshot is taken before the lambda is queued, so listeners receive the values
            // as they were at this call.
            var pcmStatus = StatusInfo;
            CallMonitorCallbacks(cb => cb.PcmoverStatusChanged(pcmStatus));
        }

        public void NotifyActivityChanged(ServiceActivity activity, MonitorChangeType change)
        {
            var info = activity?.Info;
            // Activities without info or with a zero handle produce no notice.
            if (info == null || info.Handle == 0)
            {
                return;
            }

            Ts.TraceCaller(string.Format("{0} {1}", change, info), "NotifyActivityChanged");
            CallMonitorCallbacks(cb => cb.ActivityChanged(info, change));
        }

        internal void NotifyMachineChanged(MachineData machine, MonitorChangeType change)
        {
            if (machine == null)
            {
                return;
            }
            CallMonitorCallbacks(cb => cb.MachineChanged(machine, change));
        }

        internal void NotifyTaskChanged(ServiceTask serviceTask, MonitorChangeType change)
        {
            if (serviceTask == null)
            {
                return;
            }

            // The task is converted to transfer data now, so the notice carries its handles as
            // they are at this call.
            var taskData = GetTaskData(serviceTask);
            CallMonitorCallbacks(cb => cb.TaskChanged(taskData, change));
        }

        internal void NotifyServiceTransferMethodChanged(ServiceTransferMethodData stm, MonitorChangeType change)
        {
            if (stm == null)
            {
                return;
            }
            // Only the handle and the method type reach the listeners.
            var tmd = new TransferMethodData()
            {
                Handle = stm.Handle,
                TransferMethodType = stm.TransferMethodType,
            };
            CallMonitorCallbacks(cb => cb.TransferMethodChanged(tmd, change));
        }

        internal void ClearController()
        {
            lock (ControllerLock)
            {
                ControlCallback = null;
                ControllerSession = null;
            }
        }

        public void NotifyOnDiscoveredMachine(int discoveryActivityHandle, ConnectableMachine machine)
        {
            // Every discovery is traced, but it is forwarded only when CanSendUiCallback allows.
            Ts.TraceInformation("NotifyOnDiscoveredMachine: {0} {1} ({2})",
                machine.Status.ToString(),
                machine.NetName,
                machine.Method == TransferMethodEnum.MethodCable ? "USB" : "Network"
            );
            if (CanSendUiCallback)
            {
                try
                {
                    ControlCallback.OnDiscoveredMachine(discoveryActivityHandle, machine);
                }
                catch (Exception ex)
                {
                    Ts.TraceException(ex, "NotifyOnDiscoveredMachine");
                    // A throwing controller is detached. Through the ControlCallback setter this
                    // also notifies monitors, and later discoveries are not forwarded until a new
                    // callback is assigned.
                    ClearController();
                }
            }
        }

        internal ServiceActivity FindActivity(ActivityType type)
        {
            return Activities.Find(activity => activity.Info.Type == type);
        }
        internal void AddMachine(MachineData machine)
        {
            // The handle is stored on the machine before the notice, so listeners see it.
            machine.Handle = ServiceMachines.Add(machine);
            NotifyMachineChanged(machine, MonitorChangeType.Added);
        }

        internal PcmTaskData GetTaskData(ServiceTask serviceTask)
        {
            return new PcmTaskData()
            {
                Handle = serviceTask.Handle,
                TaskType = serviceTask.TaskType,
                SourceMachineHandle = serviceTask.SrcServiceMachine?.Handle ?? 0,
                DestMachineHandle = serviceTask.DstServiceMachine?.Handle ?? 0,
                IsReady = true,
            };
        }
        internal void AddServiceTask(ServiceTask serviceTask)
        {
            serviceTask.Handle = ServiceTasks.Add(serviceTask);
            NotifyTaskChanged(serviceTask, MonitorChangeType.Added);
        }
        internal ServiceTask GetServiceTask(int taskHandle)
        {
            return ServiceTasks.Get(taskHandle);
        }
        /// <summary>
        /// Returns false when no task has that handle or the manager refuses the delete; true only
        /// after the Deleted notice is queued.
        /// </summary>
        internal bool DoDeleteTask(int taskHandle)
        {
            var serviceTask = GetServiceTask(taskHandle);
            if (serviceTask == null)
            {
                return false;
            }

            if (!RemoveServiceTask(serviceTask))
            {
                return false;
            }

            return true;
        }

        internal bool RemoveServiceTask(ServiceTask serviceTask)
        {
            if (serviceTask == null)
            {
                return false;
            }

            // The notice follows a successful delete, so a task that is not in the manager
            // produces no Deleted notice.
            if (!ServiceTasks.Delete(serviceTask.Handle))
            {
                return false;
            }

            NotifyTaskChanged(serviceTask, MonitorChangeType.Deleted);
            return true;
        }

        /// <summary>
        /// Replies are refreshed first. Activities are then cancelled, stopped and announced as
        /// deleted, each pass over all of them, before the collection is emptied. Tasks, machines
        /// and transfer methods are each announced while still registered, then cleared. State and
        /// the controller callback are left as they are.
        /// </summary>
        internal void FreePcmoverObjects()
        {
            CallbackReplies.CallForEach(reply => reply.Refresh());
            Activities.CallForEach(activity => activity.Cancel());
            Activities.CallForEach(activity => activity.stop());
            Activities.CallForEach(activity => NotifyActivityChanged(activity, MonitorChangeType.Deleted));
            Activities.DeleteAll();
            CallbackReplies.DeleteAll();

            ServiceTasks.CallForEach(serviceTask => NotifyTaskChanged(serviceTask, MonitorChangeType.Deleted));
            ServiceTasks.DeleteAll();

            ServiceMachines.CallForEach(serviceMachine => NotifyMachineChanged(serviceMachine, MonitorChangeType.Deleted));
            ServiceMachines.DeleteAll();

            // The machine registered by the constructor was removed with the others, so the
            // reference is dropped as well.
            ThisMachine = null;
            AmountCompleted = AppInventoryAmount.None;

            TransferMethods.CallForEach(stm => NotifyServiceTransferMethodChanged(stm, MonitorChangeType.Deleted));
            TransferMethods.DeleteAll();
            Policy = null;
            InitData = null;
        }
    }
}
