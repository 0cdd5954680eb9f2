using System.Collections.Generic;
using System.ServiceModel;

namespace Elretra.Pcmover.Contracts
{
  /// <summary>
  /// Extends IPcmoverMonitorCallback, so an implementer also receives the monitor events. Every
  /// call is one-way; every ui* method takes replyHandle first, and its docs call it the
  /// handle to respond to, so keep it with whatever answer the UI produces and send both back
  /// through IPcmoverControl.SendCallbackReply. In the message methods
  /// nType, nIDHelp and nDefault carry a message box's type, help topic and default answer. In the
  /// Uicc variants, msg is the text only if available, so the UI should be able to show the message
  /// from code alone. uiDisplayWrongEditionError passes both editions as uint, not as
  /// PcmoverEdition.
  /// </summary>
  public interface IPcmoverControlCallback : IPcmoverMonitorCallback
  {
    /// <summary>
    /// Callback function that delivers information about machines as they
    /// are discovered.  If the status is not one of the connected statuses,
    /// the machine should be discarded
    /// </summary>
    /// <param name="discoveryActivityHandle">
    /// The handle to the discovery activity for which this machine info
    /// was returned.
    /// </param>
    /// <param name="machine">The discovered machine.</param>
    [OperationContract(IsOneWay = true)]
    void OnDiscoveredMachine(int discoveryActivityHandle, ConnectableMachine machine);

    /// <summary>
    /// Called once the transfer direction has been determined.
    /// </summary>
    /// <param name="machine">
    /// <see cref="ConnectableMachine"/> with the <see cref="ConnectableMachine.IsSource"/>
    /// property set to true for the source machine.
    /// </param>
    [OperationContract(IsOneWay = true)]
    void OnSetDirection(ConnectableMachine machine);

    /// <summary>
    /// Callback to request message box display.
    /// </summary>
    /// <param name="msg">Message to display.</param>
    /// <param name="nType">Type.</param>
    /// <param name="nIDHelp">Help id.</param>
    /// <param name="nDefault">Default answer.</param>
    [OperationContract(IsOneWay = true)]
    void uiMessageBox(int replyHandle, string msg, uint nType, uint nIDHelp, int nDefault);

    /// <summary>
    /// Callback to display UI message from compiled UICC resources.
    /// </summary>
    /// <param name="replyHandle">The handle to respond to.</param>
    /// <param name="code">The code to use to look forthe message.</param>
    /// <param name="msg">The message text, if available.</param>
    /// <param name="nType">Possible messagebox behaviors.</param>
    /// <param name="nIDHelp">help topic</param>
    /// <param name="nDefault">Default ASN</param>
    [OperationContract(IsOneWay = true)]
    void uiDisplayUiccMessage(int replyHandle, UiCallbackCode code, string msg, uint nType, uint nIDHelp, int nDefault);

    /// <summary>
    /// Callback to display UI message from compiled UICC resources, with one
    /// substitutable string (%s) parameter.
    /// </summary>
    /// <param name="replyHandle">The handle to respond to.</param>
    /// <param name="code">The code to use to look forthe message.</param>
    /// <param name="param">
    /// The value to substitute for the %s parameter in the message.
    /// </param>
    /// <param name="msg">The message text, if available.</param>
    /// <param name="nType">Possible messagebox behaviors.</param>
    /// <param name="nIDHelp">help topic</param>
    /// <param name="nDefault">Default ASN</param>
    [OperationContract(IsOneWay = true)]
    void uiDisplayUiccMessage1Param(int replyHandle, UiCallbackCode code, string param, string msg, uint nType, uint nIDHelp, int nDefault);

    /// <summary>
    /// Callback to display UI message from compiled UICC resources, with one
    /// substitutable string (%s) parameter and a URL.
    /// </summary>
    /// <param name="replyHandle">The handle to respond to.</param>
    /// <param name="code">The code to use to look forthe message.</param>
    /// <param name="url">The URL value to substitute in place of %s.</param>
    /// <param name="msg">The message text, if available.</param>
    /// <param name="nType">Possible messagebox behaviors.</param>
    /// <param name="nIDHelp">help topic</param>
    /// <param name="nDefault">Default ASN</param>
    [OperationContract(IsOneWay = true)]
    void uiDisplayUiccMessageAndUrl(int replyHandle, UiCallbackCode code, string url, string msg, uint nType, uint nIDHelp, int nDefault);

    /// <param name="uxt">The exception category.</param>
    /// <param name="cause">Cause of the exception.</param>
    /// <param name="errorCode">Error code reported by the system.</param>
    /// <param name="strFileName">
    /// Filename or URL where the error ocurred, if applicable.
    /// </param>
    /// <param name="msg">The error message.</param>
    [OperationContract(IsOneWay = true)]
    void uiDisplaySaveLoadException(int replyHandle, UiExceptionType uxt, int cause, int errorCode, string strFileName, bool bSaving, bool bNetwork, string msg);

    /// <param name="otherEdition">
    /// Edition of the application on the other machine.
    /// </param>
    /// <param name="myEdition">
    /// Edition this application.
    /// </param>
    /// <param name="msg">
    /// A message describing the problem.
    /// </param>
    [OperationContract(IsOneWay = true)]
    void uiDisplayWrongEditionError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, uint otherEdition, uint myEdition, string msg);

    /// <summary>
    /// Callback to request authentication for loading a van file.
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void uiPromptForVanPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle);

    /// <summary>
    /// Callback to request display for span notification.
    /// </summary>
    /// <param name="fileName">File name.</param>
    /// <param name="msg">Message to display.</param>
    /// <param name="showCheckbox">True to show checkbox.</param>
    [OperationContract(IsOneWay = true)]
    void uiDisplaySpanNotification(int replyHandle, UiCallbackCode code, string fileName, string msg, bool showCheckbox);

    [OperationContract(IsOneWay = true)]
    void uiAssignMissingPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, UserDetail detail);

    [OperationContract(IsOneWay = true)]
    void uiAuthorizationError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, ValidationResult validationResult);

    [OperationContract(IsOneWay = true)]
    void uiCheckDiskSpace(int replyHandle, ActivityInfo activityInfo, List<DriveSpaceRequired> requiredList);

    [OperationContract(IsOneWay = true)]
    void uiConfirmUserMatches(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, bool bShowUsersOnly);

    [OperationContract(IsOneWay = true)]
    void uiDisplayDriveMap(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle);

    [OperationContract(IsOneWay = true)]
    void uiEarlierVersion(int replyHandle, ActivityInfo activityInfo, WindowsVersionData srcWindowsVersion, WindowsVersionData destWindowsVersion);

    [OperationContract(IsOneWay = true)]
    void uiPromptForProxyAuth(int replyHandle, string proxy);

    [OperationContract(IsOneWay = true)]
    void uiWrongMachine(int replyHandle, ActivityInfo activityInfo, string loadedMachineNetName);
  }
}
