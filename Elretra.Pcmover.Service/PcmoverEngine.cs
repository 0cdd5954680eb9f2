using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Elretra.Pcmover.Contracts;

namespace Elretra.Pcmover.Service
{
    /// <summary>
    /// This class provides the main program logic code for Elretra PCmover Enterprise Service
    /// Its functions includes starting up the main Engine .DLL and gluing it together with the
    /// GUI application, as well as monitoring and coordinating the status of the tasks being performed.
    /// </summary>
    public class PcmoverEngine : IPcmoverMonitorCallback, IPcmoverControlCallback
    {
        #region App Inventory -- Add Inventory Requirements and Respond to Progress

        AppInventoryAmount _thisAppInvAmountRequested; // what was requested of our current activity
        internal AppInventoryAmount _thisAppInvAmountComplete; // based on one of our activities ending
        internal List<int> _discoveryTransferMethodHandles;
        internal List<int> _listenTransferMethodHandles;
        object _thisAppInvLock = new object(); // locks everything app inv, currently only the given ones
        AppInventoryAmount _thisAppInvAmountRequirement; // user needs
        public bool _shuttingDown = false;
        public bool _restarting = false;

        internal ActivityClients ActivityClients = new ActivityClients();

        ThisMachineAppInvActivityClient ThisMachineAppInvActivityClient { get { return ActivityClients.FindByType<ThisMachineAppInvActivityClient>(); } }

        /// <summary>
        /// For some reason, we have yet to determine, we still do not known what kind of progress the
        /// "before" scan will report. 
        /// </summary>
        internal ProgressInfo unknownProgressInfo;

        DiscoveryActivityClient DiscoveryActivityClient
        {
            get { return ActivityClients.FindByType<DiscoveryActivityClient>(); }
        }

        public SynchronizationContext SyncContext { get; private set; }
        public PcmoverManager Service { get; private set; }
        public MachineData ThisMachine { get; private set; }
        public bool ThisMachineIsOld 
        { 
            get { return _thisMachineIsOld; }
            set
            {
                if( _thisMachineIsOld != value)
                {
                    _thisMachineIsOld = value;
                    // Changing the role changes the required scan depth, and through the
                    // requirement setter this starts, reconfigures or stops the scan. Setting the
                    // same value twice does nothing.
                    ThisMachineAppInventoryRequirement = value ? AppInventoryAmount.OldComputer : AppInventoryAmount.NewComputer;
                }
            }
        }
        public bool IsThisMachineAppInventoryComplete 
        { 
            get 
            { 
                // Complete only when no scan activity is still running and the last finished
                // amount covers the requirement. A running scan always makes this false, even if
                // an earlier result already covered it.
                return ThisMachineAppInvActivityClient == null // no activity
                    && AppInventoryAmountAtLeast(_thisAppInvAmountRequirement, _thisAppInvAmountComplete);
            } 
        }

        public AppInventoryAmount ThisMachineAppInventoryRequirement
        {
            get { return _thisAppInvAmountRequirement; }
            set
            {
                // Guarded so that assigning the same requirement does not trigger another round of
                // RunThisMachineAppInventory.
                if( _thisAppInvAmountRequirement != value )
                {
                    _thisAppInvAmountRequirement = value;
                    RunThisMachineAppInventory();
                }
            }
        }

        public delegate void AppInventoryProgressEventHandler(object sender, ProgressInfo e);
        public event AppInventoryProgressEventHandler AppInventoryProgressEvents;
        public void AppInventoryProgress(ProgressInfo progressInfo)
        {
            AppInventoryProgressEventHandler handler = AppInventoryProgressEvents;
            if (handler != null)
            {
                handler(this, progressInfo);
            }
        }

        internal bool AppInventoryAmountAtLeast( AppInventoryAmount target, AppInventoryAmount candidate )
        {
            // Relies on AppInventoryAmount values rising with the amount gathered. For example,
            // candidate OldComputer meets target NewComputer only if NewComputer <= OldComputer in
            // the enum.
            return target <= candidate;
        }

        /// <summary>
        /// start, stop, or reconfigure an activity to satisfy its requests
        /// </summary>
        internal void RunThisMachineAppInventory()
        {
            // The lock keeps the requested amount and the activity lookup consistent when
            // requirement changes and activity callbacks arrive on different threads.
            lock( _thisAppInvLock )
            {
                ThisMachineAppInvActivityClient thisMachAppInvA = ThisMachineAppInvActivityClient;
                // Enum order is the ordering of scan depth, so a completed amount at or above the
                // requirement means the data is current. Any running scan is then stopped rather
                // than left to finish.
                if (AppInventoryAmountAtLeast(_thisAppInvAmountRequirement, _thisAppInvAmountComplete))
                {
                    // that database info is up to date
                    if (thisMachAppInvA != null )
                    {
                        thisMachAppInvA.Stop( null );
                    }
                }
                else if( thisMachAppInvA != null )// not null
                {
                    // update reconfigure the scan setting
                    if( _thisAppInvAmountRequested != _thisAppInvAmountRequirement )
                    {
                        _thisAppInvAmountRequested = _thisAppInvAmountRequirement;
                        Service.ConfigureAppInventoryActivity( thisMachAppInvA.Handle, _thisAppInvAmountRequested );
                    }
                }
                else
                {
                    // start the activity that can scan and gather 
                    _thisAppInvAmountRequested = _thisAppInvAmountRequirement;
                    // The new client is not stored here. The ThisMachineAppInvActivityClient
                    // property finds it through ActivityClients, presumably once Start has run,
                    // and that lookup is how the later branches see it.
                    thisMachAppInvA = new ThisMachineAppInvActivityClient( this );
                    thisMachAppInvA.Start(ThisMachine.Handle, _thisAppInvAmountRequested );
                }
            }
        }
        #endregion

        #region Properties that can be set or gotten within this process

        // The Public API for the PcmoverEngine may call methods by getting the Service, 
        // and using those methods. However, when the Service.Monitor uses a proxy to notify us in
        // registered callbacks of the various things that are happening, it will use the
        // IMonitorService callback interface functions, and these will respond here.

        public NetworkStatsData NetworkStats { get { return Service.GetNetworkStats(); } }

        public EngineLogData EngineLogData
        {
            get { return Service.GetEngineLogData(); }
            set { Service.SetEngineLogData( value ); }
        }

        #endregion

        internal void DeleteListenTransferMethodHandles()
        {
            if (_listenTransferMethodHandles == null)
            {
                return;
            }
            foreach (int tmh in _listenTransferMethodHandles)
            {
                Service.DeleteTransferMethod(tmh);
            }

            // Set back to null so a repeat call returns at once instead of deleting the same
            // engine handles again.
            _listenTransferMethodHandles.Clear();
            _listenTransferMethodHandles = null;
        }

        private void HandleException( Exception e )
        {
            System.Windows.MessageBox.Show( "Unexpected exception in PCmover Engine: " + e.Message );
        }

        #region Public C# API function

        private bool _thisMachineIsOld = true;


        public PcmoverEngine()
        {

            // This must be constructed on the UI thread, because events are posted back to the
            // context captured here.
            this.SyncContext = SynchronizationContext.Current;
            this.Service = new PcmoverManager();

            // These two should be the same in our case, but not the generic Monitor.dll
            Service.MonitorCallbacks = this;
            // Both callback interfaces are served by this object.
            Service.ControlCallback = this;
        }

        /// <summary>
        /// Sets up callbacks for the PCmover dlls to talk to us, without having to meet any other
        /// requirements that may be needed to run transfers, publish, load, etc. The dlls will
        /// communicate with us, and let us know when they are ready, by invoking PcmoverStatusChanged.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Init()
        {
            WindowsIdentity wi = null;
            try
            {
                wi = WindowsIdentity.GetCurrent();
            }
            catch { }

            // A null identity is passed on if GetCurrent threw, which is why that failure is
            // swallowed above.
            PcmoverState serviceState = await Service.InitPcmoverApp(wi);

            if (PcmoverState.initialized == serviceState)
            {
                ThisMachine = Service.GetThisMachine();
                // The field starts as true, so setting ThisMachineIsOld to true would change
                // nothing. The requirement is set directly here so the first scan starts once the
                // engine is initialized.
                ThisMachineAppInventoryRequirement = AppInventoryAmount.OldComputer;
                return true;  // true indicates that the engine actually was called and returned something.
            }
            return false;
        }

        public int StartListenActivity(List<TransferMethodEnum> tms, string discoveryId, string password = "")
        {
            var activityClient = ActivityClients.FindByType<ListenActivityClient>();
            // Only one listen activity exists at a time. If one is already running, its handle is
            // returned and the new methods, id and password are ignored.
            if (activityClient == null)
            {
                activityClient = new ListenActivityClient(this);
                activityClient.Start(tms, discoveryId, password);
            }
            return activityClient.Handle;
        }

        public async Task ShutdownPcmoverAppAsync()
        {
            if (_shuttingDown)
            {
                // Callbacks in us sometimes won't stop, and so this can be called repeatedly.
                return;
            }
            if (Service != null)
            {
                // The flag is set before awaiting so that repeated calls and late ActivityChanged
                // callbacks are ignored while shutdown is in progress. It is never cleared, even
                // if shutdown throws.
                _shuttingDown = true;
                try
                {
                    await Service.ShutdownPcmoverAppAsync();
                    ThisMachine = null;
                    // Service is cleared only after a successful shutdown. Any callback handler
                    // that reaches Service after this point will get a null reference.
                    Service = null;
                    SyncContext = null;
                }
                catch (Exception e)
                {
                    HandleException( e );
                }
            }
        }

        public int StartDiscovery(string discoveryId)
        {
            var discoverActivityClient = DiscoveryActivityClient;
            if (discoverActivityClient != null )
            {
                // While a discovery activity is stopping, starting again only marks it to restart
                // after the stop completes. The handle returned is the existing activity's handle.
                if (discoverActivityClient.IsStopping)
                {
                    discoverActivityClient.RestartAfterStop = true;
                }
            }
            else
            {
                discoverActivityClient = new DiscoveryActivityClient(this);
                // -1 is passed as the timeout argument when discovery starts fresh.
                discoverActivityClient.Start(-1, discoveryId);
            }
            return discoverActivityClient.Handle;
        }

        public void StopDiscovery()
        {
            var discoverActivityClient = DiscoveryActivityClient;
            if (discoverActivityClient != null)
            {
                discoverActivityClient.Stop(null);
            }
        }

        #endregion

        #region Other functions

        public void PcmoverStatusChanged(PcmoverStatusInfo statusInfo)
        {
        }

        public void MachineChanged(MachineData machineData, MonitorChangeType change)
        {
        }

        public void TaskChanged(PcmTaskData taskData, MonitorChangeType change)
        {
        }

        public void TransferMethodChanged(TransferMethodData transferMethodData, MonitorChangeType change)
        {
        }

        public void PublicPropertyChanged(string key, string value)
        {
        }

        /// <summary>
        /// async void because this is a callback interface method. Exceptions are caught here,
        /// since an exception escaping an async void method cannot be observed by the caller.
        /// </summary>
        public async void ActivityChanged(ActivityInfo info, MonitorChangeType change)
        {
            try
            {
                if (_shuttingDown)
                {
                    // Ignore any callbacks that come after we are in the process of shutting down,
                    // as some of them can be in the middle of shutting down. It's too hard to try to
                    // guess the state of the activities, and whether or not to try to stop them.
                    return;
                }

                // Only notify the GUI app that something changed if the info has changed.
                if (change == MonitorChangeType.Changed)
                {
                    await OnActivityInfoChanged(info); // this is an await in caller's thread
                }
            }
            catch (Exception e)
            {
                // Exceptions from the UI or activity update are deliberately dropped so that the
                // engine callback never fails.
                e.ToString(); // to avoid compiler warning
            }
        }

        /// <summary>
        /// Pass progress information to its particular activity
        /// </summary>
        public void ActivityProgress(ActivityInfo activityInfo, ProgressInfo progressInfo)
        {
            // OnProgress returns true when an activity claimed the progress. Otherwise the latest
            // unclaimed progress is kept in unknownProgressInfo.
            if (ActivityClients.OnProgress( activityInfo, progressInfo ))
            {
                return;
            }

            // progress info is still null for the first callback
            unknownProgressInfo = progressInfo;
        }

        public delegate void ActivityInfoChangedEventHandler(object sender, ActivityInfo info);
        public event ActivityInfoChangedEventHandler ActivityInfoChangedEvents;
        public async Task OnActivityInfoChanged(ActivityInfo activityInfo)
        {
            ActivityInfoChangedEventHandler handler = ActivityInfoChangedEvents;
            if (handler != null)
            {
                // Posted to the context captured in the constructor, so UI subscribers run on that
                // thread while the caller goes on without waiting. If the constructor ran with no
                // SynchronizationContext, SyncContext is null and this throws once a handler is
                // attached.
                SyncContext.Post(o => handler(this, activityInfo), null);
            }

            await ActivityClients.OnActivityInfoChanged(activityInfo);
        }

        public void OnDiscoveredMachine( int discoveryActivityHandle, ConnectableMachine machine )
        {
        }

        public void OnSetDirection( ConnectableMachine machine )
        {
        }

        #endregion

        #region Callback implementation for IMonitorService

        // These provide ways for the PCmover Engine to report back to us about
        // what it is doing, and allow us to reply back to it where necessary.

        private const uint MB_OK = 0x00000000;
        private const uint MB_ICONERROR = 0x00000010;
        private const uint MB_ICONEXCLAMATION = 0x00000030;

        public event WPFMessageBox.MessageBoxEventHandler MessageBoxEvents;

        public void RaiseMessageBoxEvent(object sender, WPFMessageBox.MessageBoxEventArgs args)
        {
            WPFMessageBox.MessageBoxEventHandler handler = MessageBoxEvents;
            if (handler != null)
            {
                SyncContext.Post(o => handler(this, args), null);
            }
        }

        private int DisplayMessageBox(string msg, uint nType, uint nIDHelp, int nDefault)
        {
            WPFMessageBox dialog = null;

            // The default answer is returned whenever there is no WPF application or the dialog
            // throws, so the engine always gets a reply.
            int modalResult = nDefault;

            var app = System.Windows.Application.Current;

            if (app != null)
            {
                try
                {
                    dialog = new WPFMessageBox(
                        new WPFMessageBox.MessageBoxEventHandler(this.RaiseMessageBoxEvent),
                        msg,
                        Properties.Resources.ERROR,
                        nType | MB_ICONERROR,
                        nIDHelp,
                        nDefault,
                        null); // dialog locked to main window, no easy way to use to ask permission on other window

                        modalResult = dialog.DoModal();
                }
                catch (Exception)
                {
                }
            }

            return modalResult;
        }

        /// <summary>
        /// Display a message and send back user's answer by calling back Service.SendCallbackReply
        /// </summary>
        /// <param name="replyHandle"></param>
        /// <param name="msg"></param>
        /// <param name="nType"></param>
        /// <param name="nIDHelp"></param>
        /// <param name="nDefault"></param>
        public void uiMessageBox(int replyHandle, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            int answer = DisplayMessageBox(msg, nType, nIDHelp, nDefault);
            Service.SendCallbackReply(replyHandle, answer);
        }

        public void uiDisplayUiccMessage(int replyHandle, UiCallbackCode code, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            var resMgr = new System.Resources.ResourceManager(typeof(Properties.Resources));
            // A resource named after the callback code replaces the engine's text. An empty or
            // missing resource leaves the engine's message as it was.
            string resourceMsg = resMgr.GetString(code.ToString());
            if (!string.IsNullOrEmpty( resourceMsg ))
            {
                msg = resourceMsg;
            }
            uiMessageBox(replyHandle, msg, nType, nIDHelp, nDefault);
        }

        public void uiDisplayUiccMessage1Param(int replyHandle, UiCallbackCode code, string param, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            var resMgr = new System.Resources.ResourceManager(typeof(Properties.Resources));
            string resourceMsg = resMgr.GetString(code.ToString());
            if (!string.IsNullOrEmpty(resourceMsg))
            {
                // The resource text is used as a format string with param as {0}. A resource with
                // a brace in the wrong place makes string.Format throw.
                msg = string.Format( resourceMsg, param );
            }
            uiMessageBox(replyHandle, msg, nType, nIDHelp, nDefault);
        }

        public void uiDisplayUiccMessageAndUrl(int replyHandle, UiCallbackCode code, string url, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            // The url and code are not used. Only the engine's message is shown.
            int answer = DisplayMessageBox(msg, nType, nIDHelp, nDefault);
            Service.SendCallbackReply(replyHandle, answer);
        }

        public void uiDisplaySaveLoadException(int replyHandle, UiExceptionType uxt, int cause, int errorCode, string strFileName, bool bSaving, bool bNetwork, string msg)
        {
            // just show the message
            uiMessageBox(replyHandle, msg, MB_ICONEXCLAMATION, 0, 0);
        }

        public void uiDisplayWrongEditionError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, UInt32 otherEdition, UInt32 myEdition, string msg)
        {
            // just show the message
            uiMessageBox(replyHandle, msg, MB_OK, 0, 0);
        }

        public void uiAssignMissingPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, UserDetail detail)
        {
            // Provide the Domain\Name and SID of a user who has not yet had a password assigned
            Service.SendCallbackReply(replyHandle, 0);
        }

        public void uiConfirmUserMatches(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, bool bShowUsersOnly)
        {
            // Not implemented in the UI at this time. Answer Yes and let the caller proceed.
            Service.SendCallbackReply(replyHandle, 0);
        }

        public void uiDisplayDriveMap(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle)
        {
            // deprecated: the new drive mapper uses new callbacks for more
            //  fine-grain control over events during the process and allows
            //  the caller to control the actual processing
            Service.SendCallbackReply(replyHandle, 0);
        }

        public void uiEarlierVersion(int replyHandle, ActivityInfo activityInfo, WindowsVersionData srcWindowsVersion, WindowsVersionData destWindowsVersion)
        {
            // notification only: does not require a reply; we send a reply to release
            //  the lock held by the caller while we are notifying the UI. It's
            //  possible the UI won't respond at all but they work fine in NIA today...
            Service.SendCallbackReply(replyHandle, 1);
        }

        /// <summary>
        /// User has started the new service, loaded the transfer, then started a new one before/while the loaded one
        /// was running (installing).
        /// </summary>
        /// <param name="replyHandle"></param>
        /// <param name="activityInfo"></param>
        /// <param name="loadedMachineNetName"></param>
        public void uiWrongMachine(int replyHandle, ActivityInfo activityInfo, string loadedMachineNetName)
        {
            // notification only: does not require a reply; we send a reply to release
            //  the lock held by the caller while we are notifying the UI. It's
            //  possible the UI won't respond at all but they work fine in NIA today...
            Service.SendCallbackReply(replyHandle, 1);
        }

        public void uiCheckDiskSpace(int replyHandle, ActivityInfo activityInfo, List<DriveSpaceRequired> requiredList)
        {
            // for the new drive mapper model. it replaces uiDisplayDriveMap
            Service.SendCallbackReply(replyHandle, 1);
        }

        public void uiDisplaySpanNotification(int replyHandle, UiCallbackCode code, string fileName, string msg, bool showCheckbox)
        {
            // just keep going on behalf of the user, so something bad doesn't happen
            Service.SendCallbackReply(replyHandle, 1);
        }

        public void uiAuthorizationError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, ValidationResult validationResult)
        {
            // notification only: a reply releases the lock held by the caller, as for uiWrongMachine
            Service.SendCallbackReply(replyHandle, 1);
        }

        public void uiPromptForProxyAuth(int replyHandle, string proxy)
        {
            // no prompt is shown: the reply releases the caller, as for uiPromptForVanPassword
            Service.SendCallbackReply(replyHandle, 0);
        }



        private bool DisplayVanPasswordPrompt(out string vanPassword)
        {
            vanPassword = "";
            return false;
        }

        /// <summary>
        /// New for PCmover 2012 for handling Smart Security Prompt for VAN.
        /// </summary>
        /// <param name="replyHandle"></param>
        /// <param name="activityInfo"></param>
        /// <param name="transferTaskHandle"></param>
        public void uiPromptForVanPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle)
        {
            // notification only: does not require a reply; we send a reply to release
            //  the lock held by the caller while we are notifying the UI. It's
            //  possible the UI won't respond at all but they work fine in NIA today...
            Service.SendCallbackReply(replyHandle, 0);
        }

        #endregion
    }
}
