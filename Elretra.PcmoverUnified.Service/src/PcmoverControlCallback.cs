/*
 * Acts as the WCF callback for a control connection: each control notification and ui prompt it
 * receives is wrapped in a lambda over its parameters and handed unchanged to CallControlCallback
 * on the control callback manager taken from the UnifiedManager. Monitor notifications on the same
 * connection are handled by the inherited PcmoverMonitorCallback members, which go to the monitor
 * manager instead. So one instance serves both the monitor and control callback contracts, and the
 * UnifiedManager passed in must supply both managers.
 */
using System.Collections.Generic;
using System.ServiceModel;

using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Elretra.Service.Infrastructure;
using Elretra.PcmoverUnified.Contracts;

namespace Elretra.PcmoverUnified.Service
{
    /// <summary>
    /// ConcurrencyMode.Multiple without a synchronization context lets WCF run several of these
    /// forwarders at once, so two callbacks can reach the manager concurrently and not in the order
    /// they arrived.
    /// </summary>
    [CallbackBehavior(IncludeExceptionDetailInFaults = true, UseSynchronizationContext = false,
    ValidateMustUnderstand = true, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class PcmoverControlCallback : PcmoverMonitorCallback, IPcmoverControlCallback
    {
        /// <summary>
        /// Assigned only in the constructor, so every forwarder below reaches the same control
        /// manager.
        /// </summary>
        private UnifiedControlCallbackManager _pccm;

        /// <summary>
        /// The base constructor runs first and captures PcmoverMcm from the same UnifiedManager; um
        /// must not be null, since both constructors dereference it.
        /// </summary>
        public PcmoverControlCallback(UnifiedManager um) : base(um)
        {
            _pccm = um.PcmoverCcm;
        }

        #region IPcmoverControlCallback Members

        /// <summary>
        /// The discovery handle is passed along with the machine, so the receiver gets both exactly
        /// as they arrived here.
        /// </summary>
        void IPcmoverControlCallback.OnDiscoveredMachine(int discoveryActivityHandle, ConnectableMachine machine)
        {
            _pccm.CallControlCallback(cb => cb.OnDiscoveredMachine(discoveryActivityHandle, machine));
        }

        void IPcmoverControlCallback.OnSetDirection(ConnectableMachine machine)
        {
            _pccm.CallControlCallback(cb => cb.OnSetDirection(machine));
        }

        /// <summary>
        /// Prompt callbacks carry a replyHandle that is passed through untouched; the forwarder
        /// returns nothing and does not wait for any answer itself.
        /// </summary>
        void IPcmoverControlCallback.uiAssignMissingPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, UserDetail detail)
        {
            _pccm.CallControlCallback(cb => cb.uiAssignMissingPassword(replyHandle, activityInfo, transferTaskHandle, detail));
        }

        void IPcmoverControlCallback.uiAuthorizationError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, ValidationResult validationResult)
        {
            _pccm.CallControlCallback(cb => cb.uiAuthorizationError(replyHandle, activityInfo, transferTaskHandle, validationResult));
        }

        /// <summary>
        /// The list of required drive space is forwarded as received, whether it is empty or not;
        /// no totals are computed here.
        /// </summary>
        void IPcmoverControlCallback.uiCheckDiskSpace(int replyHandle, ActivityInfo activityInfo, List<DriveSpaceRequired> requiredList)
        {
            _pccm.CallControlCallback(cb => cb.uiCheckDiskSpace(replyHandle, activityInfo, requiredList));
        }

        void IPcmoverControlCallback.uiConfirmUserMatches(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, bool bShowUsersOnly)
        {
            _pccm.CallControlCallback(cb => cb.uiConfirmUserMatches(replyHandle, activityInfo, transferTaskHandle, bShowUsersOnly));
        }

        void IPcmoverControlCallback.uiDisplayDriveMap(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle)
        {
            _pccm.CallControlCallback(cb => cb.uiDisplayDriveMap(replyHandle, activityInfo, transferTaskHandle));
        }

        /// <summary>
        /// Save and load failure details travel as separate arguments (exception type, cause, error
        /// code, file name, saving flag, network flag, message); none of them is checked or
        /// combined here.
        /// </summary>
        void IPcmoverControlCallback.uiDisplaySaveLoadException(int replyHandle, UiExceptionType uxt, int cause, int errorCode, string strFileName, bool bSaving, bool bNetwork, string msg)
        {
            _pccm.CallControlCallback(cb => cb.uiDisplaySaveLoadException(replyHandle, uxt, cause, errorCode, strFileName, bSaving, bNetwork, msg));
        }

        void IPcmoverControlCallback.uiDisplaySpanNotification(int replyHandle, UiCallbackCode code, string fileName, string msg, bool showCheckbox)
        {
            _pccm.CallControlCallback(cb => cb.uiDisplaySpanNotification(replyHandle, code, fileName, msg, showCheckbox));
        }

        /// <summary>
        /// The three uiDisplayUiccMessage forwarders differ only in the extra string placed before
        /// msg (none, param or url); nType, nIDHelp and nDefault pass through unchanged in each.
        /// </summary>
        void IPcmoverControlCallback.uiDisplayUiccMessage(int replyHandle, UiCallbackCode code, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            _pccm.CallControlCallback(cb => cb.uiDisplayUiccMessage(replyHandle, code, msg, nType, nIDHelp, nDefault));
        }

        void IPcmoverControlCallback.uiDisplayUiccMessage1Param(int replyHandle, UiCallbackCode code, string param, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            _pccm.CallControlCallback(cb => cb.uiDisplayUiccMessage1Param(replyHandle, code, param, msg, nType, nIDHelp, nDefault));
        }

        void IPcmoverControlCallback.uiDisplayUiccMessageAndUrl(int replyHandle, UiCallbackCode code, string url, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            _pccm.CallControlCallback(cb => cb.uiDisplayUiccMessageAndUrl(replyHandle, code, url, msg, nType, nIDHelp, nDefault));
        }

        /// <summary>
        /// Both edition numbers are forwarded raw; any comparison between them is left to the
        /// receiver.
        /// </summary>
        void IPcmoverControlCallback.uiDisplayWrongEditionError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, uint otherEdition, uint myEdition, string msg)
        {
            _pccm.CallControlCallback(cb => cb.uiDisplayWrongEditionError(replyHandle, activityInfo, transferTaskHandle, otherEdition, myEdition, msg));
        }

        void IPcmoverControlCallback.uiEarlierVersion(int replyHandle, ActivityInfo activityInfo, WindowsVersionData srcWindowsVersion, WindowsVersionData destWindowsVersion)
        {
            _pccm.CallControlCallback(cb => cb.uiEarlierVersion(replyHandle, activityInfo, srcWindowsVersion, destWindowsVersion));
        }

        /// <summary>
        /// Unlike the Uicc variants, the plain message box carries no callback code, only the
        /// message and its display values.
        /// </summary>
        void IPcmoverControlCallback.uiMessageBox(int replyHandle, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            _pccm.CallControlCallback(cb => cb.uiMessageBox(replyHandle, msg, nType, nIDHelp, nDefault));
        }

        /// <summary>
        /// The proxy credential prompt carries only the reply handle and the proxy string, with no
        /// activity information.
        /// </summary>
        void IPcmoverControlCallback.uiPromptForProxyAuth(int replyHandle, string proxy)
        {
            _pccm.CallControlCallback(cb => cb.uiPromptForProxyAuth(replyHandle, proxy));
        }

        void IPcmoverControlCallback.uiPromptForVanPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle)
        {
            _pccm.CallControlCallback(cb => cb.uiPromptForVanPassword(replyHandle, activityInfo, transferTaskHandle));
        }

        void IPcmoverControlCallback.uiWrongMachine(int replyHandle, ActivityInfo activityInfo, string loadedMachineNetName)
        {
            _pccm.CallControlCallback(cb => cb.uiWrongMachine(replyHandle, activityInfo, loadedMachineNetName));
        }

        #endregion
    }
}
