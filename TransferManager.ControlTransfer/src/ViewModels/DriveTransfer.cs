/*
 * Runs one transfer session from a launch request that names either one machine or an old/new
 * pair. On a worker task it creates the client engines, loads or takes control of the PCmover
 * service, and builds the wizard parameters; it then starts the UI bootstrapper on the dispatcher.
 * Progress is exposed through the bindable State and StatusMessage. Once an engine is set,
 * StatusMessage follows that engine monitor's TransferState. When the UI view model leaves Active,
 * CheckState records the result, removes the shell and shuts down the old-machine engine, and it
 * does this only once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;

using Elretra.Pcmover.ClientEngine;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;

using Unity;

using PCmover.Infrastructure;
using PCmover.Infrastructure.Events;
using static PCmover.Infrastructure.EnginePolicy;

using Prism.Events;
using Prism.Mvvm;

using TransferManager.Infrastructure;
using TransferManager.PcmMonitors.Computers;
using TransferManager.PcmMonitors.Transfers;

using WizardModule;

namespace TransferManager.ControlTransfer.ViewModels
{
  public class DriveTransfer : BindableBase, IDriveTransfer
  {
    #region Properties

    protected readonly IUnityContainer _container;
    private readonly ITransferManagerConfiguration _config;
    protected PcmoverUiBootstrapper _pcmoverBootstrapper;

    /// <summary>
    /// In the two-machine case this is the new machine's engine; in the single-machine case it is
    /// the only engine. _oldEngine stays null in the single-machine case.
    /// </summary>
    private ClientEngine _engine;
    private ClientEngine _oldEngine;

    protected LlTraceSource Ts { get; }
    /// <summary>
    /// The setter first unhooks the previous engine's monitor, so a dropped engine stops raising
    /// StatusMessage changes. Setting null, as the failure paths and Dispose do, only detaches.
    /// StatusMessage is raised here because its getter depends on Engine.
    /// </summary>
    protected ClientEngine Engine { 
      get { return _engine; } 
      set { 
        if (_engine != value && _engine != null) 
          _engine.Mon.PropertyChanged -= Mon_PropertyChanged;

        _engine = value;

        if (_engine != null) 
          _engine.Mon.PropertyChanged += Mon_PropertyChanged;

        RaisePropertyChanged(nameof(Engine));
        RaisePropertyChanged(nameof(StatusMessage));
      }
    }

    private void Mon_PropertyChanged(object sender, PropertyChangedEventArgs e) 
    {
      if (e.PropertyName == nameof(Engine.Mon.TransferState))
        RaisePropertyChanged(nameof(StatusMessage));
    }

    private string _statusMessage = "Inactive";
    /// <summary>
    /// The getter shows the live monitor TransferState while an engine exists, unless
    /// initialization failed; in that case the stored failure text wins. The setter ignores writes
    /// after failure, so later steps cannot overwrite the error. While an engine is set, a write is
    /// stored silently because the getter would not show it anyway.
    /// </summary>
    public string StatusMessage
    {
      get
      {
        if (Engine != null && State != DriveTransferState.InitializationFailed)
          return Engine.Mon.TransferState;

        return _statusMessage;
      }
      set
      {
        if (State == DriveTransferState.InitializationFailed)
          return;

        if (Engine == null)
          SetProperty(ref _statusMessage, value);
        else
          _statusMessage = value;
      }
    }

    private DriveTransferState _state = DriveTransferState.Inactive;
    protected bool _isActive = false;

    public DriveTransferState State
    {
      get { return _state; }
      set
      {
        SetProperty(ref _state, value);
      }
    }

    public bool IsActive
    {
      get { return _isActive; }
      set
      {
        // The bootstrapper is activated only on a change to true. Before StartUi runs,
        // _pcmoverBootstrapper is null and nothing happens.
        if (SetProperty(ref _isActive, value) && _isActive)
        {
          _pcmoverBootstrapper?.Activate();
        }
      }
    }

    public string TransferId { get; set; }
    /// <summary>
    /// This is null until StartUi has created the bootstrapper and its view model.
    /// </summary>
    public string ReportFolder => _pcmoverBootstrapper?.UiVm?.ReportFolder;

    private TransferResultEnum _transferResult;

    public TransferResultEnum TransferResult
    {
      get { return _transferResult; }
      set 
      { 
        if (SetProperty(ref _transferResult, value))
          Ts.TraceVerbose($"DriveTransfer TransferResult = {value}");
      }
    }


    bool _hasShutdown = false;


    #endregion


    #region Constructors and Destructors

    [Obsolete("Used for design and view initialization")]
    public DriveTransfer() { }

    /// <summary>
    /// A fresh GUID is the default id. Start and StartOneMachine replace it when a machine's
    /// analysis already carries a TransferId.
    /// </summary>
    public DriveTransfer(IUnityContainer container, ITransferManagerConfiguration config, LlTraceSource ts)
    {
      _container = container;
      _config = config;
      Ts = ts;
      TransferId = Guid.NewGuid().ToString();
    }

    ~DriveTransfer()
    {
      Dispose();
    }

    #endregion

    #region Helpers


    private void SetInitializationFailure(string message)
    {
      // The message is stored before State becomes InitializationFailed, because the StatusMessage
      // setter drops every write once State is failed.
      Ts.TraceCaller(message);

      StatusMessage = message;
      State = DriveTransferState.InitializationFailed;
    }

    protected WizardParameters GetWizardParameters(PcmMonitor mon, LaunchTransferRequestInfo launchInfo)
    {
      StatusMessage = "Start Wizard";

      // The dedicated control endpoint is preferred, with the unified endpoint as the fallback.
      // When both are null, the failure is recorded here and null is returned, so callers only
      // clear Engine and stop.
      var endpoint = mon.Model.Endpoints.PcmoverControlEndpoint ?? mon.Model.Endpoints.UnifiedEndpoint;

      if (endpoint == null)
      {
        Ts.TraceInformation("No control endpoint available to take control of the computer");
        SetInitializationFailure("No control endpoint");
        return null;
      }

      //Can get this locally.
      var dict = mon.ThisMachineInfo?.EnvironmentVariables;

      var p = new WizardParameters
      {
        CompactUI = true,
        PcmoverServiceAddress = endpoint,
        ConnectToPcmoverService = mon.PcmoverWcf as IConnectToPcmoverService,
        DisableRecord = true,
        Newpol = true,
        PolicyInfo = launchInfo.PolicyInfo,
        AuthInfo = launchInfo.AuthInfo,
        ServiceEnvironment = dict == null ? null : new EnvLookup(dict),
        ConnectionId = TransferId
      };

      return p;
    }


    /// <summary>
    /// This must run on the UI thread; both callers reach it through Dispatcher.BeginInvoke from
    /// their worker task. It reads Engine, so Engine must still be set.
    /// </summary>
    protected void StartUi(WizardParameters p, string title, PcmMonitor mon)
    {
      Ts.TraceCaller("Starting PCmover UI for " + Engine.HostName);

      // SingleMachineMode null counts as false. A pair with Source "OLDPC" and new host "newpc"
      // gives "OLDPC_newpc", while single-machine mode gives just "newpc". The timestamp is then
      // appended, and that folder holds both logs and reports.
      var sourceMachineName = p.SingleMachineMode.GetValueOrDefault() ? Engine.HostName : $"{p.Source}_{Engine.HostName}";

      var dt = DateTime.Now.ToString("yyyyMMdd_HHmmss");
      var name = $"{sourceMachineName}_{dt}";

      var workFolder = Path.Combine(_config.WorkFolder, name);
      CodeHelper.trycatch(() => { Directory.CreateDirectory(workFolder); });

      p.LogFolder = workFolder;
      p.ReportFolder = workFolder;

      // The callback subscribes to reverse-connection requests on the UI thread. Those requests
      // are served by the old-machine engine.
      _pcmoverBootstrapper = new PcmoverUiBootstrapper(_container, p, title, mon, (container) =>
      {
        container.Resolve<IEventAggregator>().GetEvent<RequestReverseConnection>().Subscribe(OnRequestReverseConnection, ThreadOption.UIThread);
      });

      _pcmoverBootstrapper.Run();

      if (_pcmoverBootstrapper.UiVm != null)
        _pcmoverBootstrapper.UiVm.PropertyChanged += UiVm_PropertyChanged;

      State = DriveTransferState.ActiveTransfer;

      StatusMessage = "Active Transfer";

      // The view model may already have left Active before the handler above was attached, so the
      // state is checked once right away.
      CheckState();
    }

    private void OnRequestReverseConnection(ReverseConnectionArgs args)
    {
      // When _oldEngine is null, as in single-machine mode, the request is ignored.
      _oldEngine?.AttemptReverseConnection(args.machine, args.SetDirection, args.UseSSL);
    }

    private void UiVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(_pcmoverBootstrapper.UiVm.State))
      {
        var vm = _pcmoverBootstrapper?.UiVm;

        if (vm != null)
          Ts.TraceCaller($"{vm.TransferName} {vm.State}");

        CheckState();
      }
    }

    private void CheckState()
    {
      // Runs at most once: any state other than Active ends the transfer, and _hasShutdown stops the
      // repeat calls from StartUi and later UiVm changes.
      if (_pcmoverBootstrapper.UiVm.State != PcmoverUiViewModel.UiState.Active && !_hasShutdown)
      {
        _hasShutdown = true;

        // True only for ExitedEngineTerminated. This flag is passed to the old engine's Shutdown
        // to choose whether its service is also closed.
        var closeService = _pcmoverBootstrapper.UiVm.State == PcmoverUiViewModel.UiState.ExitedEngineTerminated;

        // Any transfer state other than these three leaves TransferResult at its current value.
        switch (_pcmoverBootstrapper.UiVm.TransferState)
        {
          case TransferStateEnum.completed_ok: TransferResult = TransferResultEnum.Successful; break;
          case TransferStateEnum.failed: TransferResult = TransferResultEnum.Errors; break;
          case TransferStateEnum.terminated: TransferResult = TransferResultEnum.Cancelled; break;
        }

        // Shell removal and shutdown are queued to the dispatcher, and State becomes Completed
        // only after both have been called.
        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
        {
          Ts.TraceInformation(Engine?.Mon.HostName + " PCmover UI is no longer active. Removing the shell");
          _pcmoverBootstrapper.RemoveShell();
          _oldEngine?.Shutdown(closeService);
          State = DriveTransferState.Completed;
        }));
      }
    }


    private void StartOneMachine(LaunchTransferRequestInfo launchInfo)
    {
      var mon = launchInfo.Machines.OnlyMachine;
      // An id already recorded by the analysis replaces the generated GUID, so a resumed transfer
      // keeps its id.
      if (mon.Analysis.TransferId != null)
        TransferId = mon.Analysis.TransferId;

      // Loading runs on the thread pool. Every failure ends in InitializationFailed, and only the
      // UI start goes back to the dispatcher.
      Task.Run(async () =>
      {
        State = DriveTransferState.Initializing;

        try
        {
          Engine = new ClientEngine(mon, Ts);

          StatusMessage = "Loading PCmover service";
          var result = await Engine.LoadPcmoverServiceAsync();
          if (result.Result != LoadPcmoverResult.Loaded)
          {
            SetInitializationFailure($"Could not load PCmover service: {result}");
            Engine = null;
            return;
          }

          var p = GetWizardParameters(mon, launchInfo);
          if (p == null)
          {
            Engine = null;
            return;
          }

          // Setting this makes StartUi name the work folder after the host alone.
          p.SingleMachineMode = true;

          Application.Current.Dispatcher.BeginInvoke((Action)(() =>
          {
            StartUi(p, mon.DisplayName, mon);
          }));
        }
#pragma warning disable CA1031 // Do not catch general exception types
        catch (Exception e)
        {
          Ts.TraceException(e);
          SetInitializationFailure("Exception: " + e.Message);

        }
#pragma warning restore CA1031 // Do not catch general exception types
      });
    }
    #endregion


    #region Implementation
    public void Start(LaunchTransferRequestInfo launchInfo)
    {
      // A null request or machine set returns without touching State. A set that is neither one
      // machine nor a pair is also ignored.
      var machines = launchInfo?.Machines;
      if (machines == null)
        return;

      if (machines.HasOnlyOne)
      {
        StartOneMachine(launchInfo);
        return;
      }

      if (!machines.HasTwo)
        return;

      // The new machine's analysis id takes precedence over the old machine's.
      var s = machines.NewMachine.Analysis.TransferId ?? machines.OldMachine.Analysis.TransferId;
      if (s != null)
        TransferId = s;

      Task.Run(async () =>
      {
        State = DriveTransferState.Initializing;

        try
        {
          _oldEngine = new ClientEngine(machines.OldMachine, Ts) { TransferId = TransferId};

          // The old-machine preparation starts before the new engine exists, so both machines are
          // prepared concurrently. Both tasks are awaited before either result is checked.
          var taskOld = PrepareOldAsync(_oldEngine, launchInfo, machines.NewMachine);

          Engine = new ClientEngine(machines.NewMachine, Ts) { TransferId = TransferId};
          var taskNew = PrepareNewAsync(Engine);

          var oldResult = await taskOld;
          var newResult = await taskNew;
          if (oldResult != null || newResult != null)
          {
            // When both sides fail, only the old machine's message is shown. The old engine is
            // shut down with true because control of its service was already requested.
            SetInitializationFailure(oldResult??newResult);
            Engine = null;
            _oldEngine.Shutdown(true);
            return;
          }

          var p = GetWizardParameters(machines.NewMachine, launchInfo);
          if (p == null)
          {
            Engine = null;
            _oldEngine.Shutdown(true);
            return;
          }

          // The wizard gets the old machine as source, including the certificate name from the old
          // engine, and the new machine as destination.
          p.Source = machines.OldMachine.MachineName;
          p.SourceAddress = machines.OldMachine.HostName;
          p.SourceCertificate = _oldEngine.GetDefaultCertificateName();
          p.DestAddress = machines.NewMachine.HostName;

          Application.Current?.Dispatcher.BeginInvoke((Action)(() =>
          {
            StartUi(p, machines.Title, machines.NewMachine);
          }));
        }
#pragma warning disable CA1031 // Do not catch general exception types
        catch (Exception e)
        {
          Ts.TraceException(e);
          SetInitializationFailure("Exception: " + e.Message);
        }
#pragma warning restore CA1031 // Do not catch general exception types
      });
    }

    /// <summary>
    /// Returns null on success or an error message. The steps run in order: connect, initialize,
    /// set public properties, optionally create a certificate, then start the old-machine
    /// activities. Any failure returns before the later steps run.
    /// </summary>
    private async Task<string> PrepareOldAsync(ClientEngine oldEngine, LaunchTransferRequestInfo launchInfo, PcmMonitor newMon)
    {
      StatusMessage = "Loading and Connecting to PCmover service on old";
      var resultInfo = await oldEngine.ConnectToControlAsync();
      if (!resultInfo.IsConnected)
        return $"Could not connect to Control endpoint on old computer: {resultInfo}";

      StatusMessage = "Taking control of PCmover service on old";

      string errorMessage;
      if (!oldEngine.InitializePcmover(_config.PcmoverEngineEdition, launchInfo.PolicyInfo, out errorMessage))
        return "Error initializing PCmover on old computer: " + errorMessage;

      //Time to update the engine with local information (should already done on resume before we call this
      if (!oldEngine.IsResuming)
      {
        oldEngine.ControlInterface.SetPublicProperty(PublicProperties.ConfiguredTargetProperty, newMon.HostName);
        oldEngine.ControlInterface.SetPublicProperty(PublicProperties.SrcOrDstProperty, PublicProperties.SrcValue);
        oldEngine.ControlInterface.SetPublicProperty(PublicProperties.IsSingleMachineModeProperty, PcmoverProperties.TrueFalseValue(false));
        oldEngine.ControlInterface.SetPublicProperty(PublicProperties.TransferIdProperty, TransferId);
      }

      Ts.TraceCaller($"Setting up SSL Certificate on old computer");

      var pol = launchInfo?.PolicyInfo?.Policy;
      if (pol != null)
      {
        var serial = launchInfo?.AuthInfo?.SerialNumber;
        if (!string.IsNullOrWhiteSpace(serial))
        {
          var sp = pol.enginePolicy?.Connection?.Network?.Settings;
          if (sp != null)
          {
            SSLFlags flags = sp.SSLFlags;
            // A certificate is created only when none of DISALLOW_ELRETRA_CA, REQUIRE_CUSTOM_CA or
            // USE_SSL is set. It also needs a policy, a nonblank serial number and network
            // settings. The creation result is only traced, not checked.
            if (!flags.HasFlag(SSLFlags.DISALLOW_ELRETRA_CA) &&
                !flags.HasFlag(SSLFlags.REQUIRE_CUSTOM_CA) &&
                !flags.HasFlag(SSLFlags.USE_SSL))
            {
              StatusMessage = "Creating SSL certificate";
              var result = oldEngine.CreateCertificate(serial, launchInfo.AuthInfo.Email,
                                                   WizardModule.Properties.Resources.LP_CertificateServer);
              Ts.TraceCaller($"Certificate creation result: {result}");
            }
            else
              Ts.TraceCaller($"Not creating a certificate because DisallowElretraCA or RequireCustomeCA is specified in policy: {flags}");
          }
          else
            Ts.TraceCaller("No Network Settings in policy, so no certificate");
        }
        else
          Ts.TraceCaller("No serial number specified, so no certificate");
      }
      else
        Ts.TraceCaller("No policy specified, so no certificate");

      StatusMessage = "Starting initial activities on old";

      if (!oldEngine.StartInitialOldMachineActivities())
        return "Error starting old computer activities";
      return null;
    }

    /// <summary>
    /// The new machine only needs its service loaded. Taking control of it is left to the wizard
    /// through GetWizardParameters and StartUi.
    /// </summary>
    private async Task<string> PrepareNewAsync(ClientEngine newEngine)
    {
      StatusMessage = "Loading PCmover service on new";
      var resultInfo = await newEngine.LoadPcmoverServiceAsync();
      if (resultInfo.Result != LoadPcmoverResult.Loaded)
        return $"Could not load PCmover service on new: {resultInfo}";

      return null;
    }

    #endregion

    public void Close()
    {
      // This asks the UI to run its own window-closing handling. It does nothing if the UI was
      // never started.
      _pcmoverBootstrapper?.UiVm?.OnWindowClosingCommand();
    }

    public void Dispose()
    {
      _pcmoverBootstrapper?.UiVm?.Close(false);
      // Clearing Engine also unhooks the monitor handler through the Engine setter.
      Engine = null;
    }
  }
}
