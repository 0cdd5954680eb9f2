/*
 * Extends the monitor callback, so monitor events arrive through inherited members and this class
 * adds the control callback's methods. Each method here writes a trace line tagged with the
 * engine's host name, and only OnDiscoveredMachine also publishes an event. The aggregator and
 * trace source come from the base class, and the null-conditional calls skip publishing or tracing
 * when either is null.
 */
using System.Collections.Generic;
using Elretra.Pcmover.ClientEngine;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using PCmover.Infrastructure.EngineEvents;
using Prism.Events;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// The control callback of a client engine: the monitor events go to the aggregator as those
    /// of <see cref="PcmoverMonitorCallback"/>, and the machines found as
    /// <see cref="ConnectableMachineStatusEvent"/>; the prompts are only traced, since the PCmover
    /// wizard, not this controller, answers them.
    /// </summary>
    public class PcmoverControlCallback : PcmoverMonitorCallback, IPcmoverControlCallback
    {
        /// <summary>
        /// Within this class the engine is read only for the host-name tag in Trace. The base
        /// constructor takes the aggregator and trace source.
        /// </summary>
        public PcmoverControlCallback(PcmoverClientEngine engine, IEventAggregator eventAggregator, LlTraceSource ts)
            : base(eventAggregator, ts)
        {
            Engine = engine;
        }

        /// <summary> The engine whose service calls back. </summary>
        public PcmoverClientEngine Engine { get; }

        /// <summary>
        /// For host name PC1 and message "uiWrongMachine 7" the line reads "PC1: uiWrongMachine 7".
        /// A null engine or host name leaves ": uiWrongMachine 7".
        /// </summary>
        private void Trace(string message) => Ts?.TraceCaller($"{Engine?.HostName}: {message}", "PcmoverControlCallback");

        public void OnDiscoveredMachine(int discoveryActivityHandle, ConnectableMachine machine)
        {
            Trace($"OnDiscoveredMachine {machine?.NetName} {machine?.Status}");
            // The discovery activity handle is dropped, and the machine is published as given,
            // even when it is null.
            EventAggregator?.GetEvent<ConnectableMachineStatusEvent>().Publish(machine);
        }

        /// <summary>
        /// Direction changes are traced, and nothing is published for them.
        /// </summary>
        public void OnSetDirection(ConnectableMachine machine) => Trace($"OnSetDirection {machine?.NetName}");

        /// <summary>
        /// uiMessageBox also traces the message text. The coded prompts that follow trace their
        /// callback code instead of the message.
        /// </summary>
        public void uiMessageBox(int replyHandle, string msg, uint nType, uint nIDHelp, int nDefault) => Trace($"uiMessageBox {replyHandle} {msg}");

        public void uiDisplayUiccMessage(int replyHandle, UiCallbackCode code, string msg, uint nType, uint nIDHelp, int nDefault) => Trace($"uiDisplayUiccMessage {replyHandle} {code}");

        public void uiDisplayUiccMessage1Param(int replyHandle, UiCallbackCode code, string param, string msg, uint nType, uint nIDHelp, int nDefault) => Trace($"uiDisplayUiccMessage1Param {replyHandle} {code}");

        public void uiDisplayUiccMessageAndUrl(int replyHandle, UiCallbackCode code, string url, string msg, uint nType, uint nIDHelp, int nDefault) => Trace($"uiDisplayUiccMessageAndUrl {replyHandle} {code}");

        /// <summary>
        /// Only the exception type is traced, not the file name, cause or error code.
        /// </summary>
        public void uiDisplaySaveLoadException(int replyHandle, UiExceptionType uxt, int cause, int errorCode, string strFileName, bool bSaving, bool bNetwork, string msg) => Trace($"uiDisplaySaveLoadException {replyHandle} {uxt}");

        /// <summary>
        /// From here on each prompt traces only its reply handle, and no method sends a reply for
        /// that handle.
        /// </summary>
        public void uiDisplayWrongEditionError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, uint otherEdition, uint myEdition, string msg) => Trace($"uiDisplayWrongEditionError {replyHandle}");

        public void uiPromptForVanPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle) => Trace($"uiPromptForVanPassword {replyHandle}");

        public void uiDisplaySpanNotification(int replyHandle, UiCallbackCode code, string fileName, string msg, bool showCheckbox) => Trace($"uiDisplaySpanNotification {replyHandle} {code}");

        public void uiAssignMissingPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, UserDetail detail) => Trace($"uiAssignMissingPassword {replyHandle}");

        public void uiAuthorizationError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, ValidationResult validationResult) => Trace($"uiAuthorizationError {replyHandle}");

        /// <summary>
        /// The list of required drive space is not read.
        /// </summary>
        public void uiCheckDiskSpace(int replyHandle, ActivityInfo activityInfo, List<DriveSpaceRequired> requiredList) => Trace($"uiCheckDiskSpace {replyHandle}");

        public void uiConfirmUserMatches(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, bool bShowUsersOnly) => Trace($"uiConfirmUserMatches {replyHandle}");

        public void uiDisplayDriveMap(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle) => Trace($"uiDisplayDriveMap {replyHandle}");

        public void uiEarlierVersion(int replyHandle, ActivityInfo activityInfo, WindowsVersionData srcWindowsVersion, WindowsVersionData destWindowsVersion) => Trace($"uiEarlierVersion {replyHandle}");

        /// <summary>
        /// The proxy name is not traced.
        /// </summary>
        public void uiPromptForProxyAuth(int replyHandle, string proxy) => Trace($"uiPromptForProxyAuth {replyHandle}");

        /// <summary>
        /// The loaded machine's net name is not traced.
        /// </summary>
        public void uiWrongMachine(int replyHandle, ActivityInfo activityInfo, string loadedMachineNetName) => Trace($"uiWrongMachine {replyHandle}");
    }
}
