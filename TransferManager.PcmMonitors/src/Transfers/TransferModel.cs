/*
 * Groups one or two monitored computers into a single transfer and derives from them the flags
 * shown for it: controller presence, pending callbacks, running activity, validity and the
 * transfer id. State is recomputed by OnMachinesChanged when machines are added, removed or
 * swapped, and by OnAnalysisChanged when a machine's analysis changes; the owning collection calls
 * both. StartNewTransfer attaches a driver resolved from the container and watches its State; when
 * the driver exits or fails to initialize, the result is stored and the driver is cleared.
 * Clearing the driver, including from Dispose, copies the report folder and transfer type,
 * disposes the driver and publishes events the collection reacts to.
 */
using Elretra.Pcmover.ClientEngine;
using Elretra.Tools.Helpers;
using Unity;
using Prism.Events;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using TransferManager.Infrastructure;
using TransferManager.PcmMonitors.Computers;

namespace TransferManager.PcmMonitors.Transfers {
    public class TransferModel : TransferMonitors, IDisposable {
        /// <summary>
        /// Trace sink shared with the owning collection; every message written through the helpers
        /// below is prefixed with ToString, which includes _id.
        /// </summary>
        private readonly LlTraceSource _ts;
        private readonly IUnityContainer _container;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Shared across all instances so each model gets the next number, e.g. the first is 1 and
        /// the second 2; the number only serves to tell instances apart in traces.
        /// </summary>
        private static int _nextId = 1;
        private int _id;

        #region Public Properties
        //==========================================================================================
        //----- DriveTransfer
        private IDriveTransfer _driveTransfer = null;
        public IDriveTransfer DriveTransfer {
            get {return _driveTransfer;}
            // Order matters when an active driver is replaced or cleared: its ReportFolder and the
            // machines' TransferType are copied first, DriveTransferEnded is published while
            // DriveTransfer still returns the old driver, and only then is that driver disposed
            // and the field replaced. AnalysisChanged is published last for each machine, so the
            // collection re-evaluates the pairing once the driver is gone.
            private set {
                if (_driveTransfer == value) return;
                if (_driveTransfer != null) {
                    ReportFolder = _driveTransfer.ReportFolder;
                    // NOTE: TransferType is set here so that it is saved in the transfer log
                    PcmoverTransferState.TransferTypeEnum transferType = PcmoverTransferState.TransferTypeEnum.None;
                    // NewMachine wins; OldMachine is consulted only when the new computer reports
                    // None, e.g. New=None and Old=a real type gives the old machine's type.
                    if (NewMachine != null) {
                        transferType = NewMachine.TransferType;
                    }
                    if (transferType == PcmoverTransferState.TransferTypeEnum.None && OldMachine != null) {
                        transferType = OldMachine.TransferType;
                    }
                    TransferType = transferType;
                    _eventAggregator.GetEvent<PcmMonitorEvents.DriveTransferEnded>().Publish(this);
                    _driveTransfer?.Dispose();
                }

                SetProperty(ref _driveTransfer, value);

                if (OldMachine != null) _eventAggregator.GetEvent<PcmMonitorEvents.AnalysisChanged>().Publish(OldMachine);
                if (NewMachine != null) _eventAggregator.GetEvent<PcmMonitorEvents.AnalysisChanged>().Publish(NewMachine);
            }
        }

        public string ReportFolder { get; private set; }

        //==========================================================================================
        //----- TransferType
        private PcmoverTransferState.TransferTypeEnum _transferType;
        public PcmoverTransferState.TransferTypeEnum TransferType {
            get {return _transferType;}
            private set {SetProperty(ref _transferType, value);}
        }

        //==========================================================================================
        //----- HasController
        private bool _hasController;
        public bool HasController {
            get {return _hasController;}
            private set {SetProperty(ref _hasController, value);}
        }

        //==========================================================================================
        //----- IsCallbackPending
        private bool _isCallbackPending;
        public bool IsCallbackPending {
            get {return _isCallbackPending;}
            private set {SetProperty(ref _isCallbackPending, value);}
        }

        //==========================================================================================
        //----- IsActivityRunning
        private bool _isActivityRunning;
        public bool IsActivityRunning {
            get {return _isActivityRunning;}
            private set {SetProperty(ref _isActivityRunning, value);}
        }

        //==========================================================================================
        //----- IsValid
        private bool _isValid = true;
        /// <summary>
        /// Starts as true so a transfer is treated as valid until CalculateIsValid first decides
        /// otherwise.
        /// </summary>
        public bool IsValid {
            get { return _isValid; }
            private set {
                // The trace is skipped when SetProperty returns false, so only actual changes of
                // validity are logged.
                if (!SetProperty(ref _isValid, value)) return;
                TraceCallerVerbose($"Changing IsValid to {value}");
            }
        }

        //==========================================================================================
        //----- CreatedTime
        public DateTime CreatedTime { get; }

        //==========================================================================================
        //----- TransferId
        private string _transferId = null;
        public string TransferId {
            get {return _transferId;}
            private set {
                SetProperty(ref _transferId, value);
            }
        }

        //==========================================================================================
        //----- TransferResult
        private TransferResultEnum _transferResult;
        public TransferResultEnum TransferResult {
            get {return _transferResult;}
            private set {
                SetProperty(ref _transferResult, value);
            }
        }
        #endregion  // Public Properties

        #region Construction and Destruction
        /// <summary>
        /// Runs both recomputations at once so a new model has correct flags before anyone reads
        /// them. NewMachine is passed before OldMachine, so when both analyses carry a TransferId
        /// the new computer's id is the one kept.
        /// </summary>
        public TransferModel(IUnityContainer container, IEventAggregator eventAggregator, TransferMonitors monitors, LlTraceSource ts) : base(monitors) {
            _ts = ts;
            _container = container;
            _eventAggregator = eventAggregator;
            CreatedTime = DateTime.Now;
            _id = _nextId++;
            _ts.TraceInformation("TransferModel constructor: " + this.ToString());
            OnMachinesChanged();
            OnAnalysisChanged(NewMachine);
            OnAnalysisChanged(OldMachine);
        }
        /// <summary>
        /// Dispose(false) does nothing, so the finalizer leaves the driver and events alone.
        /// </summary>
        ~TransferModel() {
            Dispose(false);
        }
        #endregion Construction and Destruction

        #region Public Functions
        /// <summary>
        /// Only the machine-set flags are recomputed here; validity and activity wait for the next
        /// OnAnalysisChanged.
        /// </summary>
        public void OnMachinesChanged() {
            HasController = CalculateHasController();
            IsCallbackPending = CalculateIsCallbackPending();
        }

        public void OnAnalysisChanged(PcmMonitor mon) {
            IsValid = CalculateIsValid();
            // TransferId is set only while still null, so the first monitor whose analysis is seen
            // fixes it; StartNewTransfer can still overwrite it with the driver's id.
            if (mon != null && TransferId == null) TransferId = mon.Analysis.TransferId;
            IsActivityRunning = CalculateIsActivityRunning();
        }

        /// <summary>
        /// With two machines both must report a controller; one machine without one makes the whole
        /// transfer false.
        /// </summary>
        private bool CalculateHasController() {
            if (!HasAny) return false;
            if (HasOnlyOne) return OnlyMachine.PcmoverInfo.HasController;
            return OldMachine.PcmoverInfo.HasController && NewMachine.PcmoverInfo.HasController;
        }

        private bool CalculateIsCallbackPending() {
            // Missing machines count as zero, e.g. Old=null and New=2 pending gives 2, which is
            // true.
            int numPending = (OldMachine?.PcmoverInfo.NumCallbacksPending ?? 0) + (NewMachine?.PcmoverInfo.NumCallbacksPending ?? 0);
            return numPending > 0;
        }

        private bool CalculateIsActivityRunning() {
            var m1 = OldMachine;
            var m2 = NewMachine;
            if (m1?.IsActivityRunning == true) return true;
            if (m2?.IsActivityRunning == true) return true;
            return false;
        }

        /// <summary>
        /// Each trace below is written only while IsValid is still true, so the reason is logged
        /// once at the change from valid to invalid. A single machine is invalid only when its
        /// analysis knows the transfer is not single-machine; unknown counts as valid. With two
        /// machines, either one known to be in a single-machine transfer makes the pair invalid.
        /// </summary>
        private bool CalculateIsValid() {
            if (!HasAny) {
                if (IsValid) TraceCallerVerbose("Marking transfer invalid because it has no machines");
                return false;
            }
            if (HasOnlyOne) {
                var analysis = OnlyMachine?.Analysis;
                if (analysis != null && analysis.KnowSingleMachineTransfer) {
                    if (analysis.IsSingleMachineTransfer) return true;
                    if (IsValid) TraceCallerVerbose("Marking transfer invalid because it is not a Single Machine Transfer, but it has only 1 machine");
                    return false;
                }
                return true;
            }
            var oldMachineAnalysis = OldMachine?.Analysis;
            if (oldMachineAnalysis != null && oldMachineAnalysis.KnowSingleMachineTransfer && oldMachineAnalysis.IsSingleMachineTransfer) {
                if (IsValid) TraceCallerVerbose("Marking transfer invalid because the old computer is in a single machine transfer, but there are 2 machines");
                return false;
            }
            var newMachineAnalysis = NewMachine?.Analysis;
            if (newMachineAnalysis != null && newMachineAnalysis.KnowSingleMachineTransfer && newMachineAnalysis.IsSingleMachineTransfer) {
                if (IsValid) TraceCallerVerbose("Marking transfer invalid because the new computer is in a single machine transfer, but there are 2 machines");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both overrides refresh the controller and callback flags after the base class changes
        /// the machine set.
        /// </summary>
        public override void Remove(PcmMonitor mon) {
            base.Remove(mon);
            OnMachinesChanged();
        }

        public override void Change(TransferMonitors tms) {
            base.Change(tms);
            OnMachinesChanged();
        }

        /// <summary>
        /// Assigning DriveTransfer first ends and disposes any previous driver through the setter.
        /// The handler is attached before Start so state changes raised during Start are seen. The
        /// driver's TransferId then replaces any id taken from the analyses.
        /// </summary>
        public void StartNewTransfer(LaunchTransferRequestInfo launchInfo) {
            TraceCallerInformation(null);
            this.DriveTransfer = _container.Resolve<IDriveTransfer>();
            this.DriveTransfer.PropertyChanged += DriveTransfer_PropertyChanged;
            this.DriveTransfer.Start(launchInfo);
            this.TransferId = this.DriveTransfer.TransferId;
            _eventAggregator.GetEvent<PcmMonitorEvents.DriveTransferStarted>().Publish(this);
        }

        private void DriveTransfer_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // The pattern captures the driver in a local, so it stays usable after DriveTransfer
            // is set to null, since that setter disposes it.
            if (e.PropertyName == nameof(IDriveTransfer.State) && DriveTransfer is IDriveTransfer driveTransfer) {
                if (driveTransfer.State == DriveTransferState.Exited) {
                    // The result is read before clearing because the setter disposes the driver.
                    this.TransferResult = driveTransfer.TransferResult;
                    TraceCallerInformation($"DriveTransferState is Exited, stop driving transfer: {this.TransferResult}");
                    this.DriveTransfer = null;
                } else if (driveTransfer.State == DriveTransferState.InitializationFailure) {
                    // Built before clearing for the same reason.
                    var msg = "Initialization failure: " + driveTransfer.StatusMessage;
                    this.TransferResult = TransferResultEnum.Failed;
                    this.DriveTransfer = null;
                    Elretra.Tools.Popups.WPFMessageBox.ShowDialogAsync(_container, _eventAggregator, msg, "",
                        Elretra.Tools.Popups.PopupEvents.MBType.OK, System.Windows.MessageBoxImage.None,System.Windows.MessageBoxResult.None);
                }
            }
        }

        /// <summary>
        /// Decides whether mon still belongs in this transfer. A single-machine analysis matches
        /// only when mon is the sole machine. Otherwise the role comes from the analysis or, when
        /// it is 0, from the slot mon occupies. The monitor must then sit in that slot, and the
        /// machine in the other slot must have the name the analysis expects as its partner, e.g.
        /// role OldComputer with OtherComputerMachineName "B" matches only if NewMachine's
        /// MachineName is "B".
        /// </summary>
        public bool MatchesRole(PcmMonitor mon) {
            if (mon.Analysis.IsSingleMachineTransfer) return HasOnlyOne && mon == OnlyMachine;
            if (HasOnlyOne) return false;
            var role = mon.Analysis.Role;
            if (role == 0) {
                // NOTE: We are forced to compare by reference, because the comparison for PcmMonitor is ignoring the Ordinal field.
                if (OldMachine == mon) role = PcmoverTransferState.TransferRole.OldComputer;
                else if (NewMachine == mon) role = PcmoverTransferState.TransferRole.NewComputer;
                else return false;
            }
            if (role == PcmoverTransferState.TransferRole.OldComputer) {
                if (OldMachine != mon) return false;
                return NewMachine?.MachineName == mon.Analysis.OtherComputerMachineName;
            }
            // Any role other than OldComputer is checked as the new computer.
            if (NewMachine != mon) return false;
            return OldMachine?.MachineName == mon.Analysis.OtherComputerMachineName;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Setting DriveTransfer to null goes through its setter, which disposes the driver and
        /// publishes DriveTransferEnded and AnalysisChanged when a driver was attached.
        /// </summary>
        private void Dispose(bool disposing) {
            // Managed members are touched only on an explicit Dispose, never from the finalizer.
            if (disposing) DriveTransfer = null;
        }
        public override string ToString() {
            return $"{base.ToString()} ({_id})";
        }
        #endregion Public Functions
        #region Private Methods
        /// <summary>
        /// A null msg logs just the model's identity; the caller name is filled in by the compiler
        /// through CallerMemberName.
        /// </summary>
        private void TraceCallerInformation(string msg, [CallerMemberName] string caller = "") {
            var txt = msg == null ? this.ToString() : $"{this.ToString()} {msg}";
            _ts.TraceCaller(TraceEventType.Information, txt, caller);
        }
        private void TraceCallerVerbose(string msg, [CallerMemberName] string caller = "") {
            var txt = msg == null ? this.ToString() : $"{this.ToString()} {msg}";
            _ts.TraceCaller(TraceEventType.Verbose, txt, caller);
        }
        #endregion Private Methods
    }
}
