/*
 * Wraps one unified connection as loader and PCmover control connections, and runs the client
 * engine that drives PCmover through the control connection. Each wrapper marks itself closed when
 * the service lacks the matching contract. A wrapper closes the underlying connection only when
 * told it owns it. PcmMonitorClientEngine loads the service through the monitor and takes a
 * control connection from it. It can then become the controller, initialize PCmover with an
 * optional policy and wait for it to run, and it stops being the controller before closing.
 */
using Elretra.Service.Contracts;
using Elretra.PcmoverUnified.Contracts;
using Elretra.PcmoverLoad.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.ClientEngine;
using Elretra.Tools.Helpers;
using PCmover.Infrastructure;
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TransferManager.Infrastructure;

namespace TransferManager.PcmMonitors.Computers
{
    public class UnifiedConnectionBase : IServiceConnection
    {
        protected IPcmoverUnifiedConnection _unifiedConnection;
        /// <summary>
        /// When false, the unified connection is shared, and Close only marks this wrapper closed.
        /// </summary>
        protected bool _closeUnified;
        public UnifiedConnectionBase(IPcmoverUnifiedConnection unifiedConnection, bool closeUnified)
        {
            _unifiedConnection = unifiedConnection;
            _closeUnified = closeUnified;
            // A null connection gives a wrapper that is closed from the start.
            IsOpen = _unifiedConnection != null;
        }

        public bool IsOpen { get; set; }

        public void Close()
        {
            IsOpen = false;
            if (_closeUnified)
            {
                _unifiedConnection?.Close();
                // Only an owned connection is released; a shared one stays set, so the interface
                // properties still return it and callers must check IsOpen.
                _unifiedConnection = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
    public class UnifiedLoadConnection : UnifiedConnectionBase, IPcmoverLoaderConnection
    {
        public UnifiedLoadConnection(IPcmoverUnifiedConnection unifiedConnection, bool closeUnified) :
            base(unifiedConnection, closeUnified)
        {
            if (_unifiedConnection != null)
            {
                // A service without the loader contract leaves the wrapper closed right after
                // construction.
                if (!_unifiedConnection.UnifiedInterface.GetAvailableContracts().HasLoader())
                {
                    Close();
                }
            }
        }

        public IPcmoverLoaderBase LoaderInterface => _unifiedConnection?.UnifiedInterface;

    }
    public class UnifiedPcmoverControlConnection : UnifiedConnectionBase, IPcmoverControlConnection
    {
        public UnifiedPcmoverControlConnection(IPcmoverUnifiedConnection unifiedConnection, bool closeUnified):
            base(unifiedConnection, closeUnified)
        {

            if (_unifiedConnection != null)
            {
                var available = _unifiedConnection.UnifiedInterface.GetAvailableContracts();
                // The same rule applies to the PcmoverService flag: without it IsOpen ends false.
                if (!available.HasFlag(AvailablePcmoverContracts.PcmoverService))
                {
                    Close();
                }
            }
        }

        public IPcmoverMonitor MonitorInterface => _unifiedConnection?.UnifiedInterface;

        public IPcmoverQuery QueryInterface => _unifiedConnection?.UnifiedInterface;

        public IPcmoverControl ControlInterface => _unifiedConnection?.UnifiedInterface;

        public string HostName => _unifiedConnection?.HostName;
    }

    public class PcmMonitorClientEngine : Elretra.Pcmover.ClientEngine.PcmoverClientEngine,IPcmoverController
    {
        public PcmMonitor Mon { get; }
        IPcmoverControlConnection _connection;
        bool _isController;
        /// <summary>
        /// Setting the connection also sets the base ControlInterface, so clearing it to null
        /// clears both.
        /// </summary>
        protected IPcmoverControlConnection Connection
        {
            get => _connection;
            set
            {
                _connection = value;
                ControlInterface = _connection?.ControlInterface;
            }
        }

        public PcmMonitorClientEngine(PcmMonitor mon, LlTraceSource ts) : base(ts)
        {
            Mon = mon;
            HostName = Mon.HostName;
        }

        public Task<LoadPcmoverResultInfo> LoadPcmoverServiceAsync()
        {
            return Mon.LoadPcmoverServiceAsync(5000);
        }

        public async Task<ConnectToPcmoverResultInfo> ConnectToControlAsync(IPcmoverControlCallback controlCallback)
        {
            ConnectToPcmoverResultInfo result = new ConnectToPcmoverResultInfo { IsConnected = false };
            try
            {
                result.LoadResult = await Mon.LoadPcmoverServiceAsync(5000);
                if (result.LoadResult.Result == LoadPcmoverResult.Success)
                {
                    Connection = await Mon.GetPcmoverControlConnectionAsync(controlCallback);
                    // Both a null connection and a closed one count as not connected.
                    result.IsConnected = Connection != null && Connection.IsOpen;
                }
            }
            catch (Exception exc)
            {
                // Any exception is traced and the result is returned with IsConnected false;
                // LoadResult stays unset if loading itself threw.
                Ts.TraceException(exc);
            }
            return result;
        }

        public void CloseConnection()
        {
            try
            {
                // StopBeingController is sent only if BecomeController succeeded on this engine.
                if (_isController && HasControlInterface)
                {
                    ControlInterface.StopBeingController();
                }
                _isController = false;
                Connection?.Close();
            }
            catch (Exception exc)
            {
                Ts.TraceException(exc);
            }
            // Cleared even when closing threw, which also clears ControlInterface.
            Connection = null;
        }
        public void Shutdown(bool closeService)
        {
            // A true closeService asks the app to shut down; false only gives up control. In both
            // cases the connection is closed afterwards.
            if (closeService)
            {
                Elretra.Tools.Helpers.CodeHelper.trycatch(() =>
                {
                    ControlInterface.ShutdownPcmoverApp(true);
                });
            }
            else
            {
                Elretra.Tools.Helpers.CodeHelper.trycatch(() =>
                {
                    ControlInterface.StopBeingController();
                });
            }
            CloseConnection();
        }
        public bool BecomeController()
        {
            if (!ControlInterface.BecomeController(CallbackState.Register))
            {
                Ts.TraceCaller("Cannot become controller");
                return false;
            }
            // The property is set only after registration succeeds, and _isController follows it
            // so that CloseConnection knows to release control.
            ControlInterface.SetPublicProperty(PublicProperties.ControllerProperty, "TransferManager");
            _isController = true;
            return true;
        }

        public bool InitPcmover(PcmoverEdition edition, PolicyInfo policyInfo, out string errorMessage)
        {
            errorMessage = string.Empty;
            ServiceData = GetPcmoverServiceData();
            // Null data is treated as a failed call and stops initialization.
            if (ServiceData == null)
            {
                errorMessage = $"Cannot get Pcmover Service Data, probaby because of a CommunicationException";
                return false;
            }
            var state = ServiceData.PcmoverInfo.State;
            if (state == PcmoverState.ShuttingDown)
            {
                Ts.TraceCaller($"PCmover service is shutting down, cannot initialize");
                errorMessage = $"PCmover service is shutting down, cannot initialize";
                return false;
            }
            // Only a stopped service is initialized; any other state apart from ShuttingDown is
            // treated as a run to resume.
            if (state == PcmoverState.Stopped)
            {
                IsResuming = false;
                bool havePolicy = false;
                // Policy text is taken from PolicyString, else from the Policy object, else from
                // the file at PolicyPath; the policy is used only if that text is non-blank and
                // SetPolicy accepts it.
                if (string.IsNullOrWhiteSpace(policyInfo.PolicyString))
                {
                    if (policyInfo.Policy != null)
                    {
                        policyInfo.PolicyString = policyInfo.Policy.GetPolicyString();
                    }
                    else if (!string.IsNullOrWhiteSpace(policyInfo.PolicyPath))
                    {
                        Elretra.Tools.Helpers.CodeHelper.trycatch(() =>
                        {
                            policyInfo.PolicyString = File.ReadAllText(policyInfo.PolicyPath);
                        });
                    }
                }

                if (!string.IsNullOrWhiteSpace(policyInfo.PolicyString))
                {
                    if (SetPolicy(policyInfo.PolicyString))
                    {
                        havePolicy = true;
                    }
                }
                // Without an accepted policy the app is initialized with only the edition.
                InitPcmoverData data = new InitPcmoverData { Edition = edition };
                if (havePolicy)
                {
                    data.PolicyFile = "*SPF*";
                }
                state = ControlInterface.InitPcmoverApp(data);
                // Polls the status every 50 ms on the calling thread until the state leaves
                // Starting. Example: InitPcmoverApp returns Starting, then polls return Starting,
                // Starting, Running, which gives two sleeps before the loop ends with Running.
                while (state == PcmoverState.Starting)
                {
                    state = ControlInterface.GetPcmoverStatus().State;
                    if (state == PcmoverState.Starting)
                    {
                        Thread.Sleep(50);
                    }
                }
                // Any final state other than Running, such as Stopped returned directly by
                // InitPcmoverApp, fails initialization.
                if (state != PcmoverState.Running)
                {
                    Ts.TraceCaller($"Unexpected PCmover state: {state}");
                    errorMessage = $"Unexpected PCmover state: {state}";
                    return false;
                }
            }
            else
            {
                IsResuming = true;
            }
            return true;
        }

        /// <summary>
        /// These explicit interface members expose the base engine's values.
        /// </summary>
        IPcmoverControl IPcmoverController.ControlInterface => ControlInterface;

        string IPcmoverController.HostName => HostName;
    }
}
