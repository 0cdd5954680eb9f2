/*
 * Implements the unified service's single callback contract by splitting it across five narrower
 * receivers, one per kind of event: the top-level contract changes, PCmover's monitor events,
 * PCmover's control prompts and discovered machines, and the download service's control and
 * monitor events. Each method forwards its arguments unchanged to exactly one receiver and returns
 * its result, if any. A receiver left null makes its methods silent no-ops, so a caller can take
 * only the event kinds it cares about. The receivers are set once in the constructor and never
 * change.
 */
using System.Collections.Generic;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverUnified.Contracts;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// The unified service's callback: passes each event on to the target of its kind, and drops
    /// the events whose target was not given.
    /// </summary>
    public class PcmoverUnifiedCallback : IPcmoverUnifiedCallback
    {
        /// <summary>
        /// Receives only AvailableContractsChanged.
        /// </summary>
        private readonly ITopUnifiedCallback _top;
        /// <summary>
        /// Receives the discovered machines, the direction change and every ui* prompt.
        /// </summary>
        private readonly IPcmoverControlCallback _control;
        /// <summary>
        /// Receives the seven monitor events: status, activity progress and changes, machines,
        /// tasks, transfer methods and public properties.
        /// </summary>
        private readonly IPcmoverMonitorCallback _monitor;
        /// <summary>
        /// Receives the download error, completion, package update and reboot events.
        /// </summary>
        private readonly IDownloadControlCallback _downloadControl;
        /// <summary>
        /// Receives only DownloadStatusChanged.
        /// </summary>
        private readonly IDownloadMonitorCallback _downloadMonitor;

        /// <param name="top">Receives the changes of the services the unified service reaches.</param>
        /// <param name="control">Receives PCmover's prompts and the machines it finds.</param>
        /// <param name="monitor">Receives PCmover's monitor events.</param>
        /// <param name="downloadControl">Receives the download service's control events.</param>
        /// <param name="downloadMonitor">Receives the download status.</param>
        public PcmoverUnifiedCallback(ITopUnifiedCallback top, IPcmoverControlCallback control, IPcmoverMonitorCallback monitor,
            IDownloadControlCallback downloadControl, IDownloadMonitorCallback downloadMonitor)
        {
            // Any of the five may be null; nothing is checked here, and each forwarding method
            // tests its own receiver with ?. on every call.
            _top = top;
            _control = control;
            _monitor = monitor;
            _downloadControl = downloadControl;
            _downloadMonitor = downloadMonitor;
        }

        /// <summary>
        /// Goes to the top receiver, the only event that is not for one of the narrower receivers.
        /// </summary>
        public void AvailableContractsChanged(AvailablePcmoverContracts availableContracts) => _top?.AvailableContractsChanged(availableContracts);

        /// <summary>
        /// From here to PublicPropertyChanged each event goes to the monitor receiver, with the
        /// same signature as IPcmoverMonitorCallback, so a PcmoverMonitorCallback can be passed in
        /// to turn them into aggregator events.
        /// </summary>
        public void PcmoverStatusChanged(PcmoverStatusInfo statusInfo) => _monitor?.PcmoverStatusChanged(statusInfo);

        public void ActivityProgress(ActivityInfo activityInfo, ProgressInfo progressInfo) => _monitor?.ActivityProgress(activityInfo, progressInfo);

        public void ActivityChanged(ActivityInfo activityInfo, MonitorChangeType change) => _monitor?.ActivityChanged(activityInfo, change);

        public void MachineChanged(MachineData machineData, MonitorChangeType change) => _monitor?.MachineChanged(machineData, change);

        public void TaskChanged(PcmTaskData taskData, MonitorChangeType change) => _monitor?.TaskChanged(taskData, change);

        public void TransferMethodChanged(TransferMethodData transferMethodData, MonitorChangeType change) => _monitor?.TransferMethodChanged(transferMethodData, change);

        public void PublicPropertyChanged(string key, string value) => _monitor?.PublicPropertyChanged(key, value);

        /// <summary>
        /// The discovery activity's handle goes with each machine, so the receiver can tell which
        /// discovery found it when more than one runs.
        /// </summary>
        public void OnDiscoveredMachine(int discoveryActivityHandle, ConnectableMachine machine) => _control?.OnDiscoveredMachine(discoveryActivityHandle, machine);

        public void OnSetDirection(ConnectableMachine machine) => _control?.OnSetDirection(machine);

        /// <summary>
        /// Each ui* prompt carries a replyHandle, which is passed on unchanged so the receiver can
        /// answer the right prompt; the simulated control service takes answers by that handle in
        /// SendCallbackReply. When the control receiver is null the prompt is dropped here and
        /// nothing answers it.
        /// </summary>
        public void uiMessageBox(int replyHandle, string msg, uint nType, uint nIDHelp, int nDefault) =>
            _control?.uiMessageBox(replyHandle, msg, nType, nIDHelp, nDefault);

        public void uiDisplayUiccMessage(int replyHandle, UiCallbackCode code, string msg, uint nType, uint nIDHelp, int nDefault) =>
            _control?.uiDisplayUiccMessage(replyHandle, code, msg, nType, nIDHelp, nDefault);

        public void uiDisplayUiccMessage1Param(int replyHandle, UiCallbackCode code, string param, string msg, uint nType, uint nIDHelp, int nDefault) =>
            _control?.uiDisplayUiccMessage1Param(replyHandle, code, param, msg, nType, nIDHelp, nDefault);

        public void uiDisplayUiccMessageAndUrl(int replyHandle, UiCallbackCode code, string url, string msg, uint nType, uint nIDHelp, int nDefault) =>
            _control?.uiDisplayUiccMessageAndUrl(replyHandle, code, url, msg, nType, nIDHelp, nDefault);

        public void uiDisplaySaveLoadException(int replyHandle, UiExceptionType uxt, int cause, int errorCode, string strFileName, bool bSaving, bool bNetwork, string msg) =>
            _control?.uiDisplaySaveLoadException(replyHandle, uxt, cause, errorCode, strFileName, bSaving, bNetwork, msg);

        /// <summary>
        /// Both edition numbers go on as raw uint values; nothing here reads them.
        /// </summary>
        public void uiDisplayWrongEditionError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, uint otherEdition, uint myEdition, string msg) =>
            _control?.uiDisplayWrongEditionError(replyHandle, activityInfo, transferTaskHandle, otherEdition, myEdition, msg);

        public void uiPromptForVanPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle) =>
            _control?.uiPromptForVanPassword(replyHandle, activityInfo, transferTaskHandle);

        public void uiDisplaySpanNotification(int replyHandle, UiCallbackCode code, string fileName, string msg, bool showCheckbox) =>
            _control?.uiDisplaySpanNotification(replyHandle, code, fileName, msg, showCheckbox);

        public void uiAssignMissingPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, UserDetail detail) =>
            _control?.uiAssignMissingPassword(replyHandle, activityInfo, transferTaskHandle, detail);

        public void uiAuthorizationError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, ValidationResult validationResult) =>
            _control?.uiAuthorizationError(replyHandle, activityInfo, transferTaskHandle, validationResult);

        /// <summary>
        /// The list of required drive space is passed by reference, not copied.
        /// </summary>
        public void uiCheckDiskSpace(int replyHandle, ActivityInfo activityInfo, List<DriveSpaceRequired> requiredList) =>
            _control?.uiCheckDiskSpace(replyHandle, activityInfo, requiredList);

        public void uiConfirmUserMatches(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, bool bShowUsersOnly) =>
            _control?.uiConfirmUserMatches(replyHandle, activityInfo, transferTaskHandle, bShowUsersOnly);

        public void uiDisplayDriveMap(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle) =>
            _control?.uiDisplayDriveMap(replyHandle, activityInfo, transferTaskHandle);

        public void uiEarlierVersion(int replyHandle, ActivityInfo activityInfo, WindowsVersionData srcWindowsVersion, WindowsVersionData destWindowsVersion) =>
            _control?.uiEarlierVersion(replyHandle, activityInfo, srcWindowsVersion, destWindowsVersion);

        public void uiPromptForProxyAuth(int replyHandle, string proxy) => _control?.uiPromptForProxyAuth(replyHandle, proxy);

        public void uiWrongMachine(int replyHandle, ActivityInfo activityInfo, string loadedMachineNetName) =>
            _control?.uiWrongMachine(replyHandle, activityInfo, loadedMachineNetName);

        /// <summary>
        /// The only event for the download monitor receiver.
        /// </summary>
        public void DownloadStatusChanged(DownloadStatusInfo statusInfo) => _downloadMonitor?.DownloadStatusChanged(statusInfo);

        /// <summary>
        /// The four remaining events go to the download control receiver.
        /// </summary>
        public void DisplayDownloadError(IEnumerable<string> FailedPackages) => _downloadControl?.DisplayDownloadError(FailedPackages);

        /// <summary>
        /// The restart flag is passed on as is; whether to restart is left to the receiver.
        /// </summary>
        public void DownloadCompleted(bool restart) => _downloadControl?.DownloadCompleted(restart);

        public void PackageUpdated(DownloadPackage package) => _downloadControl?.PackageUpdated(package);

        public void TimeToReboot() => _downloadControl?.TimeToReboot();
    }
}
