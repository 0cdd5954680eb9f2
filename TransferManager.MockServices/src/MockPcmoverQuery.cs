/*
 * Answers read-only queries against a MockPcmoverService. Each method resolves an integer handle
 * through one of the service's registries (Activities, ServiceMachines, TransferMethods,
 * ServiceTasks) and maps the object it finds to a contract type. Activity getters first check that
 * the activity implements the interface the query needs. An unknown handle or the wrong kind of
 * activity usually yields a traced 0, null or Error result rather than an exception. Queries the
 * mock does not simulate throw NotSupportedException. The connection is open from construction
 * until Close or Dispose, and while it is closed QueryInterface returns null, but the query
 * methods still answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using TransferManager.Infrastructure;

namespace TransferManager.MockServices
{
    public class MockPcmoverQuery : IPcmoverQuery, IPcmoverQueryConnection, IServiceConnection, IDisposable
    {
        // Our parent service instance
        protected MockPcmoverService Service { get; }

        /// <summary>
        /// Uses the parent service's trace source, so traces from every connection on that service
        /// go to the same place.
        /// </summary>
        protected LlTraceSource Ts => Service.Ts;

        protected System.ServiceModel.EndpointAddress LocalAddress { get; }

        /// <summary>
        /// Starts true, so a new connection is usable immediately; only Close clears it, and
        /// nothing sets it back.
        /// </summary>
        bool _isOpen = true;

        // True if pcmover has been initialized already and cannot be initialized a second time
        protected bool IsPcmoverInitialized => Service.IsPcmoverInitialized;

        public MockPcmoverQuery(MockPcmoverService pcmoverService, System.ServiceModel.EndpointAddress endpointAddress)
        {
            Service = pcmoverService;
            LocalAddress = endpointAddress;
        }

        /// <summary>
        /// Callers below treat a null result as an invalid machine handle.
        /// </summary>
        protected MachineData GetServiceMachine(int machineHandle) => Service.ServiceMachines.Get(machineHandle);

        protected ServiceTransferMethodData GetServiceTransferMethod(int transferMethodHandle)
            => Service.TransferMethods.Get(transferMethodHandle);

        protected ServiceTask GetServiceTask(int taskHandle) => Service.ServiceTasks.Get(taskHandle);

        //****************************************************************
        //* IPcmoverQueryConnection interface
        //* See TransferManager.Infrastructure.IPcmoverQueryConnection for documentation
        //****************************************************************
        public IPcmoverQuery QueryInterface => IsOpen ? this : null;

        //****************************************************************
        //* IServiceConnection interface
        //* See TransferManager.Infrastructure.IServiceConnection for documentation
        //****************************************************************
        public bool IsOpen => _isOpen;
        /// <summary>
        /// Only flips the flag; the connection stays attached to Service and its methods keep
        /// working.
        /// </summary>
        public void Close() { _isOpen = false; }
        /// <summary>
        /// Virtual so that MockPcmoverMonitor can override it; it still has to call this base to
        /// close the connection.
        /// </summary>
        public virtual void Dispose() { Close(); }
        //****************************************************************
        //* IPcmoverService interface
        //****************************************************************

        // Note that the instances of this interface are either called only from client's pcmover or 
        // or called once per service instance created by the client. Thus, the functions can be 
        // called from multiple concurrent threads but the accesses are independent of each other. Thus, 
        // there is no concern for sharing any of the below variables.

        public ActivityInfo GetActivityInfo(int activityHandle) => Service.Activities.Get(activityHandle)?.Info;

        /// <summary>
        /// The pattern match fails both for an unknown handle (null) and for an activity that is
        /// not an IMachineActivity; both cases are traced and return 0. A matching activity with no
        /// machine also returns 0, so 0 serves as the no-handle value.
        /// </summary>
        public int GetActivityMachineHandle(int activityHandle)
        {
            if (!(Service.Activities.Get(activityHandle) is IMachineActivity activity))
            {
                Ts.TraceCaller($"Invalid activity {activityHandle}", nameof(GetActivityMachineHandle));
                return 0;
            }

            MachineData machine = activity.ActivityServiceMachine;
            if (machine == null)
            {
                Ts.TraceCaller("No machine available", nameof(GetActivityMachineHandle));
                return 0;
            }
            return machine.Handle;
        }

        public ProgressInfo GetActivityProgressInfo(int activityHandle)
        {
            // Unlike its neighbours, an unknown handle gives null here without a trace.
            ServiceActivity activity = Service.Activities.Get(activityHandle);
            return activity?.Progress;
        }

        public int GetActivityTaskHandle(int activityHandle)
        {
            // Same two-step check as GetActivityMachineHandle: wrong kind or unknown handle
            // returns a traced 0, and a task activity without a task also returns a traced 0.
            if (!(Service.Activities.Get(activityHandle) is ITaskActivity activity))
            {
                Ts.TraceCaller($"Invalid activity {activityHandle}", nameof(GetActivityTaskHandle));
                return 0;
            }

            ServiceTask serviceTask = activity.ActivityServiceTask;
            if (serviceTask == null)
            {
                Ts.TraceCaller("No task available", nameof(GetActivityTaskHandle));
                return 0;
            }

            return serviceTask.Handle;
        }

        public int GetActivityTransferMethodHandle(int activityHandle)
        {
            // Same pattern for transfer-method activities, with 0 meaning no transfer method.
            if (!(Service.Activities.Get(activityHandle) is ITransferMethodActivity activity))
            {
                Ts.TraceCaller($"Invalid activity {activityHandle}", nameof(GetActivityTransferMethodHandle)); 
                return 0;
            }

            ServiceTransferMethodData smethod = activity.ActivityServiceTransferMethod;
            if (smethod == null)
            {
                Ts.TraceCaller("No transfer method available", nameof(GetActivityTransferMethodHandle));
                return 0;
            }

            return smethod.Handle;
        }

        public IEnumerable<int> GetActivityTransferMethodHandles(int activityHandle)
        {
            // On failure this returns null rather than an empty sequence, so callers must check
            // for null before enumerating.
            if (!(Service.Activities.Get(activityHandle) is ITransferMethodsActivity activity))
            {
                Ts.TraceCaller($"Invalid activity {activityHandle}", nameof(GetActivityTransferMethodHandles));
                return null;
            }

            IEnumerable<ServiceTransferMethodData> smethods = activity.ActivityServiceTransferMethods;
            if (smethods == null)
            {
                Ts.TraceCaller("No transfer methods available", nameof(GetActivityTransferMethodHandles));
                return null;
            }

            // Select is lazy: the handles are read from the activity's collection each time the
            // result is enumerated, not when this method returns.
            return smethods.Select(tm => tm.Handle);
        }

        public IEnumerable<ActivityInfo> GetAllActivityInfo()
        {
            var infos = new List<ActivityInfo>();
            // Collected into a new list, so the returned sequence does not change when activities
            // are added to or removed from the service later.
            Service.Activities.CallForEach((ServiceActivity activity) => { infos.Add(activity.Info); });

            return infos;
        }

        public IEnumerable<MachineData> GetAllMachineData()
        {
            List<MachineData> machines = new List<MachineData>();
            Service.ServiceMachines.CallForEach(m => machines.Add(m));

            return machines;
        }

        public IDictionary<string, string> GetAllPublicProperties()
        {
            // Copying inside the lock gives the caller a snapshot it can enumerate without holding
            // the lock. This only guards against writers that lock the same dictionary instance.
            lock (Service.PublicProperties)
            {
                return new Dictionary<string, string>(Service.PublicProperties);
            }
        }

        public IEnumerable<PcmTaskData> GetAllTaskData()
        {
            List<PcmTaskData> tasks = new List<PcmTaskData>();
            // Uses the same Service.GetTaskData conversion as GetTaskData(int), so both queries
            // describe a task identically.
            Service.ServiceTasks.CallForEach(t => tasks.Add(Service.GetTaskData(t)));

            return tasks;
        }

        public IEnumerable<TransferMethodData> GetAllTransferMethodData()
        {
            List<TransferMethodData> transferMethods = new List<TransferMethodData>();
            Service.TransferMethods.CallForEach(tm => transferMethods.Add(tm));

            return transferMethods;
        }

        public AppInventoryStatus GetAppInventoryActivityStatus(int appInventoryActivityHandle)
        {
            // Only an AppInventoryServiceActivity qualifies. AmountToDo is reported as
            // Configuration and AmountCompleted as Completed.
            if (!(Service.Activities.Get(appInventoryActivityHandle) is AppInventoryServiceActivity activity))
            {
                Ts.TraceCaller($"Invalid AppInventory activity handle {appInventoryActivityHandle}", nameof(GetAppInventoryActivityStatus));
                return null;
            }

            return new AppInventoryStatus {Configuration = activity.AmountToDo, Completed = activity.AmountCompleted };
        }

        public ExpandSnapshotActivityParameters GetExpandSnapshotActivityParameters(int expandSnapshotActivityHandle)
        {
            // Not implemented for the mock
            throw new NotSupportedException();
        }

        public FileTransferMethodInfo GetFileTransferMethodInfo(int fileTransferMethodHandle)
        {
            // Not implemented for the mock
            throw new NotSupportedException();
        }

        public IEnumerable<ReportData> GetGenerateReportsActivityData(int generateReportsActivityHandle)
        {
            // Not implemented for the mock
            throw new NotSupportedException();
        }

        public ImageMapData GetImageTransferMethodInfo(int imageTransferMethodHandle)
        {
            // Not implemented for the mock
            throw new NotSupportedException();
        }

        public InitPcmoverData GetInitPcmoverData()
        {
            return Service.InitData;
        }

        public AppInventoryAmount? GetMachineAppInventoryAmount(int machineHandle)
        {
            MachineData machine = GetServiceMachine(machineHandle);

            // An unknown handle is traced and returns null.
            if (machine == null)
            {
                Ts.TraceCaller($"Invalid machine {machineHandle}", nameof(GetMachineAppInventoryAmount));
                return null;
            }

            // A known machine that is not the local machine throws instead of returning null.
            if (machine.Type != MachineType.LocalMachine)
            {
                // Only the local machine is supported by the mock
                throw new NotSupportedException();
            }

            // The handle is used only for validation: the amount returned is the service-wide
            // AmountCompleted, not a value stored per machine.
            return Service.AmountCompleted;
        }

        public MachineData GetMachineData(int machineHandle)
        {
            return GetServiceMachine(machineHandle);
        }

        public NetworkStatsData GetNetworkStats()
        {
            // Every call returns a new, default-valued statistics object.
            return new NetworkStatsData();
        }

        public NetworkTransferMethodInfo GetNetworkTransferMethodInfo(int networkTransferMethodHandle)
        {
            // The as cast gives null both for an unknown handle and for a method that is not a
            // network transfer method; either way null is returned, with no trace.
            var networkMethod = GetServiceTransferMethod(networkTransferMethodHandle) as ServiceNetworkTransferMethodData;
            if (networkMethod == null)
            {
                return null;
            }

            return new NetworkTransferMethodInfo
            {
                Target = networkMethod.NetworkTransferMethod.Target,
                bSecure = networkMethod.NetworkTransferMethod.bSecure,
            };
        }

        public string GetPublicProperty(string key)
        {
            string value = null;

            // A null key returns null without taking the lock. A missing key also returns null,
            // because TryGetValue sets value to null when it finds nothing.
            if (key != null)
            {
                lock (Service.PublicProperties)
                {
                    Service.PublicProperties.TryGetValue(key, out value);
                }
            }

            return value;
        }

        public PcmoverStatusInfo GetPcmoverStatus()
        {
            return Service.StatusInfo;
        }
        
        public PcmTaskData GetTaskData(int taskHandle)
        {
            ServiceTask serviceTask = GetServiceTask(taskHandle);
            if (serviceTask == null)
            {
                Ts.TraceCaller($"Invalid task handle: {taskHandle}", nameof(GetTaskData));
                return null;
            }

            return Service.GetTaskData(serviceTask);
        }

        public TaskSummaryData GetTaskSummaryData(int taskHandle, bool regularUsersOnly)
        {
            var task = GetServiceTask(taskHandle);
            if (task == null)
            {
                Ts.TraceCaller($"Invalid taskHandle {taskHandle}", nameof(GetTaskSummaryData));
                return null;
            }

            // Most of the summary is fixed: Status is always Success, users are null, and all
            // counts are zero. Action maps Customize to Customize and NewComputerSetup to
            // NewComputerSetup; any other task type becomes Transfer. Version, times, machines and
            // transfer method type come from the service and the task.
            var summary = new TaskSummaryData
            {
                Version = Service.Version,
                StartTime = task.StartTime,
                FinishTime = task.EndTime,
                Status = TransferProcessResult.Success,
                SrcMachine = task.SrcServiceMachine,
                SrcUser = null,
                DestMachine = task.DstServiceMachine,
                DestUser = null,
                Action = task.TaskType == PcmTaskType.Customize
                    ? TaskAction.Customize
                    : task.TaskType == PcmTaskType.NewComputerSetup
                        ? TaskAction.NewComputerSetup
                        : TaskAction.Transfer,
                TransferMethodType = task.TransferMethod.TransferMethodType,
                UsersTransferred = 0,
                UsersCreated = 0,
                GroupsTransferred = 0,
                GroupsCreated = 0,
                Applications = 0,
            };

            return summary;
        }

        /// <summary>
        /// Any known task reports Success; only an unknown handle gives Error, after a trace.
        /// </summary>
        public TransferProcessResult GetTaskTransferResult(int taskHandle)
        {
            ServiceTask task = GetServiceTask(taskHandle);
            if (task == null)
            {
                Ts.TraceCaller($"Invalid task handle: {taskHandle}", nameof(GetTaskTransferResult));
                return TransferProcessResult.Error;
            }

            return TransferProcessResult.Success;
        }

        public MachineData GetThisMachine()
        {
            return Service.ThisMachine;
        }

        public TransferActivityParameters GetTransferActivityParameters(int transferActivityHandle)
        {
            // The activity must implement ITransferParametersActivity; otherwise this is traced
            // and returns null.
            if (!(Service.Activities.Get(transferActivityHandle) is ITransferParametersActivity activity))
            {
                Ts.TraceCaller($"Invalid activity {transferActivityHandle}", nameof(GetTransferActivityParameters));
                return null;
            }

            // A missing transfer method or fill task is reported as handle 0, matching the
            // no-handle value used by the other getters.
            return new TransferActivityParameters
            {
                TransferMethodHandle = (activity.ActivityServiceTransferMethod == null) ? 0 : activity.ActivityServiceTransferMethod.Handle,
                FillTaskHandle = (activity.ActivityFillServiceTask == null) ? 0 : activity.ActivityFillServiceTask.Handle,
                AllowUndo = activity.ActivityAllowUndo,
            };
        }

        public TransferMethodData GetTransferMethodData(int transferMethodHandle)
        {
            // Not implemented for the mock
            throw new NotSupportedException();
        }

        /// <summary>
        /// Any existing activity, of whatever kind, gets the same fixed speeds of 10000 both ways;
        /// an unknown handle gives null.
        /// </summary>
        public TransferSpeeds GetTransferSpeeds(int transferActivityHandle)
        {
            // Return a fake value for mock purposes.
            return Service.Activities.Get(transferActivityHandle) == null
                ? null 
                : new TransferSpeeds { LocalSpeed = 10000ul, RemoteSpeed = 10000ul };
        }
                
        public Version GetPcmoverVersion()
        {
            // The version is reported only once the service state is Initialized; in every other
            // state this returns null.
            if (Service.State == PcmoverState.Initialized)
            {
                return Service.Version;
            }

            return null;
        }

        public WinUpgradeTransferMethodInfo GetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle)
        {
            // Not implemented for the mock
            throw new NotSupportedException();
        }

        public string GetDownloadManagerEndpointAddress(Elretra.Service.Contracts.ServiceType serviceType)
        {
            // The endpoint starts from this connection's local address. The contract, base name
            // and net.tcp port set below then turn it into the download manager's address for the
            // requested service type.
            var staticBindings = new StandardBindingsEndpoint { Uri = LocalAddress.Uri };

            Type contractType = null;
            // Query, Monitor and Control each select the matching download contract interface.
            switch (serviceType)
            {
                case Elretra.Service.Contracts.ServiceType.Query:
                    contractType = typeof(Elretra.Download.Contracts.IDownloadQuery);
                    break;
                case Elretra.Service.Contracts.ServiceType.Monitor:
                    contractType = typeof(Elretra.Download.Contracts.IDownloadMonitor);
                    break;
                case Elretra.Service.Contracts.ServiceType.Control:
                    contractType = typeof(Elretra.Download.Contracts.IDownloadControl);
                    break;
            }

            // The expected contract and port are also assigned in other places of the code. Try not to change them here without 
            // ensuring that all the other contract indications are changed accordingly.
            staticBindings.Contract = new ContractInfo(contractType, "control", "v2.0041");
            staticBindings.BaseName = "lldownload";
            staticBindings.SetPort("net.tcp", 29723);
            // The null-conditional returns null if the built endpoint has no Uri.
            return staticBindings.Uri?.AbsoluteUri;
        }
    }
}
