/*
 * Implements the unified service's duplex callback for tests, keeping only the available-contracts
 * notifications and ignoring every other callback. Each notification is added to a blocking
 * collection, so a test can wait for one with a timeout instead of polling; the unified manager
 * tests wait up to ten seconds with TryTake. Callbacks are not routed through a synchronization
 * context, so WCF dispatches them on its own threads, and they can arrive while the test thread is
 * blocked waiting on the collection.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverUnified.Contracts;

namespace Elretra.Tests.Unified
{
    /// <summary> A unified client's callback that records the available-contracts changes. </summary>
    [System.ServiceModel.CallbackBehavior(UseSynchronizationContext = false)]
    public class UnifiedCallbackRecorder : IPcmoverUnifiedCallback
    {
        /// <summary>
        /// Unbounded and thread-safe; changes are taken in arrival order, and a change nobody takes
        /// stays queued.
        /// </summary>
        public BlockingCollection<AvailablePcmoverContracts> ContractChanges { get; } = new BlockingCollection<AvailablePcmoverContracts>();

        /// <summary>
        /// Runs on a service thread; Add does not block because the collection has no capacity
        /// limit.
        /// </summary>
        public void AvailableContractsChanged(AvailablePcmoverContracts availableContracts) => ContractChanges.Add(availableContracts);

        /// <summary>
        /// The remaining members have empty bodies: the contract requires them, and nothing here
        /// reacts to them.
        /// </summary>
        public void PcmoverStatusChanged(PcmoverStatusInfo statusInfo) { }
        public void ActivityProgress(ActivityInfo activityInfo, ProgressInfo progressInfo) { }
        public void ActivityChanged(ActivityInfo activityInfo, MonitorChangeType change) { }
        public void MachineChanged(MachineData machineData, MonitorChangeType change) { }
        public void TaskChanged(PcmTaskData taskData, MonitorChangeType change) { }
        public void TransferMethodChanged(TransferMethodData transferMethodData, MonitorChangeType change) { }
        public void PublicPropertyChanged(string key, string value) { }
        public void OnDiscoveredMachine(int discoveryActivityHandle, ConnectableMachine machine) { }
        public void OnSetDirection(ConnectableMachine machine) { }
        public void uiMessageBox(int replyHandle, string msg, uint nType, uint nIDHelp, int nDefault) { }
        public void uiDisplayUiccMessage(int replyHandle, UiCallbackCode code, string msg, uint nType, uint nIDHelp, int nDefault) { }
        public void uiDisplayUiccMessage1Param(int replyHandle, UiCallbackCode code, string param, string msg, uint nType, uint nIDHelp, int nDefault) { }
        public void uiDisplayUiccMessageAndUrl(int replyHandle, UiCallbackCode code, string url, string msg, uint nType, uint nIDHelp, int nDefault) { }
        public void uiDisplaySaveLoadException(int replyHandle, UiExceptionType uxt, int cause, int errorCode, string strFileName, bool bSaving, bool bNetwork, string msg) { }
        public void uiDisplayWrongEditionError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, uint otherEdition, uint myEdition, string msg) { }
        public void uiPromptForVanPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle) { }
        public void uiDisplaySpanNotification(int replyHandle, UiCallbackCode code, string fileName, string msg, bool showCheckbox) { }
        public void uiAssignMissingPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, UserDetail detail) { }
        public void uiAuthorizationError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, ValidationResult validationResult) { }
        public void uiCheckDiskSpace(int replyHandle, ActivityInfo activityInfo, List<DriveSpaceRequired> requiredList) { }
        public void uiConfirmUserMatches(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, bool bShowUsersOnly) { }
        public void uiDisplayDriveMap(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle) { }
        public void uiEarlierVersion(int replyHandle, ActivityInfo activityInfo, WindowsVersionData srcWindowsVersion, WindowsVersionData destWindowsVersion) { }
        public void uiPromptForProxyAuth(int replyHandle, string proxy) { }
        public void uiWrongMachine(int replyHandle, ActivityInfo activityInfo, string loadedMachineNetName) { }
        /// <summary>
        /// The download callbacks belong to the same contract and are ignored in the same way.
        /// </summary>
        public void DownloadStatusChanged(DownloadStatusInfo statusInfo) { }
        public void DisplayDownloadError(IEnumerable<string> FailedPackages) { }
        public void DownloadCompleted(bool restart) { }
        public void PackageUpdated(DownloadPackage package) { }
        public void TimeToReboot() { }
    }
}
