/*
 * Runs the main window. The constructor subscribes to aggregator events and builds the commands.
 * It then either opens a logon popup, on a domain machine where the admins group is found, or
 * shows the transfer and policy regions at once and publishes IsAuthenticated and
 * PopulateComputerList. Later events choose which side regions are visible and resize the second
 * column. The policy popup works as request and reply: PolicyRequested opens it, and OK or Cancel
 * close it and publish PolicySelected. Policy files are gathered from the user-level PolicyPath
 * variable, which the constructor sets to the local app-data folder when it is unset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Elretra.Tools.Popups;
using static Elretra.Tools.Popups.PopupEvents;
using Unity;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Mvvm;
using TransferManager.ControlTransfer.ViewModels;
using TransferManager.ControlTransfer.Views;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.UiEvents;
using TransferManager.PcmMonitors;
using TransferManager.PcmMonitors.Transfers;
using TransferManager.Properties;
using TransferManager.Views;
using Environment = System.Environment;

namespace TransferManager.ViewModels
{
	public class MainWindowViewModel : PopupContainerViewModelBase
	{
		/// <summary>
		/// Machine-wide registry key that IsDefaultPolicy reads together with the value name below.
		/// </summary>
		private static string _policySettingsKeyPath = "Software\\Elretra\\TransferManager\\Settings";
		private static string _defaultPolicyPathValueName = "DefaultPolicyPath";
		private readonly ITransferManagerConfiguration config;
		private readonly IEventAggregator _eventAggregator;
		private bool _UsePolicyFile;
		private bool _IsTransferListShown;
		private bool _IsPolicyListShown;
		private bool _HideSplitter;
		private bool _ShowServiceListRegion;
		private bool _ShowPolicyEditorRegion;
		private bool _ShowConfigureTransferRegion;
		private bool _ShowPcmDetailRegion;
		private Brush _BorderBrush;
		private string _Title;
		private GridLength _FirstWidth;
		private GridLength _SecondWidth;
		private TabItem _tabItem;
		/// <summary>
		/// Starting tab index; OnDriveTransferStarted later moves the selection to index 0.
		/// </summary>
		private int _tabIndex = 2;
		private object _RightTransferTab;
		/// <summary>
		/// Ends with a separator, so Path.GetDirectoryName at the PolicyPath setup returns this
		/// same folder without the trailing backslash.
		/// </summary>
		private readonly string _Path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Elretra\\PCmover\\";
		private bool showReportList;
		private ObservableCollection<Reports> _ReportsList;
		private Reports _CurrentSelectedReport;
		private bool _IsPolicyPopupOpen;
		private ObservableCollection<PolicyFileName> _Files;
		private PolicyFileName _CurrentSelectedFile;
		private PolicyFileName _PolicyName;
		/// <summary>
		/// Set while a close is being handled, so a second WindowClosing skips the prompt and
		/// disposal and goes straight to Shutdown.
		/// </summary>
		private bool _closing;
		/// <summary>
		/// The path the last PolicyRequested came with, which Cancel gives back.
		/// </summary>
		private string _requestedPolicyPath;

		public bool UsePolicyFile
		{
			get { return (_UsePolicyFile); }
			set { SetProperty(ref _UsePolicyFile, value); }
		}

		public bool IsTransferListShown
		{
			get { return (_IsTransferListShown); }
			private set
			{
				SetProperty(ref _IsTransferListShown, value);
			}
		}

		public bool IsPolicyListShown
		{
			get { return (_IsPolicyListShown); }
			private set
			{
				SetProperty(ref _IsPolicyListShown, value);
			}
		}

		public bool HideSplitter
		{
			get
			{
				// Computed from the two list flags: true unless both lists are shown, so the
				// splitter appears only when there are two panes to split.
				return !_IsPolicyListShown || !IsTransferListShown;
			}
			private set { SetProperty(ref _HideSplitter, value); }
		}

		public bool ShowServiceListRegion
		{
			get { return _ShowServiceListRegion; }
			private set { SetProperty(ref _ShowServiceListRegion, value); }
		}

		public bool ShowPolicyEditorRegion
		{
			get { return _ShowPolicyEditorRegion; }
			private set { SetProperty(ref _ShowPolicyEditorRegion, value); }
		}

		public bool ShowConfigureTransferRegion
		{
			get { return _ShowConfigureTransferRegion; }
			private set { SetProperty(ref _ShowConfigureTransferRegion, value); }
		}

		public bool ShowPcmDetailRegion
		{
			get { return _ShowPcmDetailRegion; }
			private set { SetProperty(ref _ShowPcmDetailRegion, value); }
		}

		public Brush BorderBrush
		{
			get
			{
				return (_BorderBrush);
			}

			private set
			{
				SetProperty(ref _BorderBrush, value);
			}
		}

		public string Title
		{
			get
			{
				return (_Title);
			}

			private set
			{
				SetProperty(ref _Title, value);
			}
		}

		public GridLength FirstWidth
		{
			get
			{
				return (_FirstWidth);
			}
			set
			{
				SetProperty(ref _FirstWidth, value);
			}
		}

		public GridLength SecondWidth
		{
			get
			{
				return (_SecondWidth);
			}
			set
			{
				SetProperty(ref _SecondWidth, value);
			}
		}

		public int TabIndex
		{
			get
			{
				return _tabIndex;
			}
			set
			{
				SetProperty(ref _tabIndex, value);
			}
		}

		public TabItem TabItem
		{
			get
			{
				return _tabItem;
			}
			set
			{
				TabItem oldVal = _tabItem;
				// SetProperty returns true only on a real change, so selecting the same tab again
				// does nothing; otherwise the old tab is deactivated before the new one is
				// activated.
				if (SetProperty(ref _tabItem, value))
				{
					SetIsActive(oldVal, false);
					SetIsActive(_tabItem, true);
				}
			}
		}

		/// <summary>
		/// Prism's ViewAndViewModelAction applies the flag to the view and to its DataContext,
		/// where either implements ITabActiveAware. A null tab, or content that is not a
		/// ContentControl, is ignored.
		/// </summary>
		private void SetIsActive(TabItem tabItem, bool val)
		{
			if (tabItem?.Content is ContentControl s)
			{
				MvvmHelpers.ViewAndViewModelAction<ITabActiveAware>(s.Content, iaa => iaa.IsActive = val);
			}
		}

		public object RightTransferTab
		{
			get
			{
				return _RightTransferTab;
			}
			set
			{
				SetProperty(ref _RightTransferTab, value);

				// Null clears the tab without publishing. Any other value must be a PcmoverUiView
				// whose DataContext is a PcmoverUiViewModel, or the casts throw.
				if (value != null)
				{
					var vm = (PcmoverUiViewModel)((PcmoverUiView)value).DataContext;
					var transferName = vm.TransferName;
					eventAggregator.GetEvent<TransferTabChanged>().Publish(transferName);
				}
			}
		}

		public bool ShowReportList
		{
			get
			{
				return (showReportList);
			}
			private set
			{
				SetProperty(ref showReportList, value);
			}
		}

		public ObservableCollection<Reports> ReportsList
		{
			get
			{
				return (_ReportsList);
			}
			private set
			{
				SetProperty(ref _ReportsList, value);
			}
		}

		public Reports CurrentSelectedReport
		{
			get
			{
				return (_CurrentSelectedReport);
			}
			set
			{
				SetProperty(ref _CurrentSelectedReport, value);
			}
		}

		/// <summary>
		/// Marked obsolete with error set, so any call from code fails to compile; only design
		/// tools use it.
		/// </summary>
		[Obsolete("For design only", true)]
		public MainWindowViewModel()
		{
		}

		public MainWindowViewModel(IUnityContainer container, ITransferManagerConfiguration config, IEventAggregator eventAggregator)
			: base(container, eventAggregator)
		{
			this.config = config;
			// These two subscriptions give no ThreadOption, so their handlers run on the
			// publisher's thread; the rest are marshalled to the UI thread.
			eventAggregator.GetEvent<ShowPolicyEditorRegion>().Subscribe(OnShowPolicyEditor);
			eventAggregator.GetEvent<ShowServicesRegion>().Subscribe(OnShowServices);
			eventAggregator.GetEvent<ShowTransferConfiguration>().Subscribe(OnShowTransferConfiguration, ThreadOption.UIThread);
			eventAggregator.GetEvent<ShowPcmDetail>().Subscribe(OnShowPCMDetail, ThreadOption.UIThread);
			eventAggregator.GetEvent<PcmMonitorEvents.DriveTransferStarted>().Subscribe(OnDriveTransferStarted, ThreadOption.UIThread);
			eventAggregator.GetEvent<ShowReports>().Subscribe(OnShowReports, ThreadOption.UIThread);
			eventAggregator.GetEvent<PolicyRequested>().Subscribe(OnPolicyRequested, ThreadOption.UIThread);
			eventAggregator.GetEvent<IsAuthenticated>().Subscribe(OnSendComputerList, ThreadOption.UIThread);
			_eventAggregator = eventAggregator;

			WindowClosing = new DelegateCommand(OnWindowClosingCommand);
			OnOpenReport = new DelegateCommand(OnOpenReportCommand);
			OnCancelReportList = new DelegateCommand(OnCancelReportListCommand);
			OnPolicyOK = new DelegateCommand(OnPolicyOKCommand);
			OnPolicyCancel = new DelegateCommand(OnPolicyCancelCommand);
			OnPolicyBrowse = new DelegateCommand(OnPolicyBrowseCommand);

			BorderBrush = Brushes.Silver;

			// The second column starts collapsed and opens to 350 only when a detail or
			// configuration panel is shown.
			SecondWidth = new GridLength(0);
			FirstWidth = new GridLength(400);
			Title = Resources.Title;

			// Not awaited. The registry read runs synchronously here; only the dialog and the
			// shutdown continue after the constructor returns.
			CheckFIPS().ConfigureAwait(false);

			// On the logon path every region stays hidden until IsAuthenticated fires and
			// OnSendComputerList reveals the transfer list. The other path publishes
			// IsAuthenticated itself, so the same handler runs there too.
			if (ShouldAuthenticate())
			{
				IsTransferListShown = false;
				IsPolicyListShown = false;
				ShowServiceListRegion = false;
				ShowPolicyEditorRegion = false;
				eventAggregator.GetEvent<ShowPopup>().Publish(new ResolveInfo(typeof(LogonPopupView)));

			}
			else
			{
				ShowServiceListRegion = config.UseTransferManager;
				// The policy editor takes the main region whenever the transfer manager is turned
				// off.
				ShowPolicyEditorRegion = !(config.UseTransferManager);
				IsTransferListShown = config.UseTransferManager;
				IsPolicyListShown = config.UsePolicyManager;
				eventAggregator.GetEvent<IsAuthenticated>().Publish();
				eventAggregator.GetEvent<PopulateComputerList>().Publish();
			}

			ShowConfigureTransferRegion = false;
			ShowPcmDetailRegion = false;

			// Create Policy File Location if it doesn't exist
			if (!System.IO.Directory.Exists(_Path))
			{
				Directory.CreateDirectory(_Path);
			}

			// Set Environment Variable if the 'PolicyPath' does not exist
			if (Environment.GetEnvironmentVariable("PolicyPath", EnvironmentVariableTarget.User) == null)
			{
				string policyPath = Path.GetDirectoryName(_Path);
				Environment.SetEnvironmentVariable("PolicyPath", policyPath, EnvironmentVariableTarget.User);
			}

			// Must follow the variable setup, because GetPolicies reads PolicyPath; on a first run
			// it would otherwise find nothing to scan.
			GetPolicies();
			IsPolicyPopupOpen = false;
		}

		/// <summary>
		/// Handles IsAuthenticated on both startup paths. The ShowServicesRegion(true) it publishes
		/// ends in OnShowServices, which shows the service list and hides the policy editor
		/// whatever the configuration says.
		/// </summary>
		private void OnSendComputerList()
		{
			// After a domain logon the transfer list is still hidden from the constructor.
			IsTransferListShown = config.UseTransferManager;
			// The modules filled the tabs' regions after the first tab was selected, so the
			// selected tab's view hears only now that it is active.
			SetIsActive(TabItem, true);
			_eventAggregator.GetEvent<PopulateComputerList>().Publish();
			_eventAggregator.GetEvent<ShowServicesRegion>().Publish(true);
		}

		/// <summary>
		/// A null or empty path leaves UsePolicyFile and PolicyName as they were. The file list is
		/// rescanned on every request, so newly added .pol files appear.
		/// </summary>
		private void OnPolicyRequested(string path)
		{
			_requestedPolicyPath = path;
			if (!string.IsNullOrEmpty(path))
			{
				UsePolicyFile = true;
				PolicyName = new PolicyFileName(path);
			}
			GetPolicies();
			IsPolicyPopupOpen = true;
		}

		/// <summary>
		/// Shares SecondWidth with OnShowPCMDetail, so hiding either panel collapses the column
		/// even while the other's flag is still true.
		/// </summary>
		private void OnShowTransferConfiguration(bool show)
		{
			ShowConfigureTransferRegion = show;
			if (show)
			{
				SecondWidth = new GridLength(350);
			}
			else
			{
				SecondWidth = new GridLength(0);
			}
		}

		private void OnShowPCMDetail(bool show)
		{
			ShowPcmDetailRegion = show;
			if (show)
			{
				SecondWidth = new GridLength(350);
			}
			else
			{
				SecondWidth = new GridLength(0);
			}
		}

		private void OnDriveTransferStarted(TransferModel transferModel)
		{
			TabIndex = 0;
		}

		public DelegateCommand WindowClosing { get; private set; }
		/// <summary>
		/// async void, because it is a command handler. If the user answers No while transfers are
		/// being driven, _closing is reset so the next close asks again; otherwise transfers and
		/// monitors are disposed before Shutdown.
		/// </summary>
		private async void OnWindowClosingCommand()
		{
			if (!_closing)
			{
				_closing = true;
				var transfers = container.Resolve<ITransferCollection>();
				if (transfers != null)
				{
					if (transfers.IsDrivingAnyTransfers)
					{
						var result = await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.KillActive, Resources.ActiveTransfers, MBType.YesNo, MessageBoxImage.Question);
						if (result == MessageBoxResult.No)
						{
							_closing = false;
							return;
						}
					}
					transfers.Dispose();
				}

				container.Resolve<IPcmMonitorCollection>()?.Dispose();
			}

			Shutdown();
		}

		/// <summary>
		/// Discovery is stopped only when the transfer manager is enabled, since only that mode
		/// uses the service.
		/// </summary>
		private void Shutdown()
		{
			if (config.UseTransferManager)
			{
				container.Resolve<IPcmoverWcf>().StopDiscovery();
			}

            Application.Current.Shutdown();
		}
          
		/// <summary>
		/// A missing key, a missing value or a value that is not an int all leave fipsEnabled
		/// false, so startup continues. A non-zero Enabled shows an error and shuts the application
		/// down.
		/// </summary>
		private async Task CheckFIPS()
		{
			bool fipsEnabled = false;
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Lsa\\FipsAlgorithmPolicy"))
				{
					if (key != null)
					{
						// The unboxing cast throws on a null or non-DWORD value; the empty catch
						// below turns that into "not enabled".
						fipsEnabled = ((int)key.GetValue("Enabled") != 0) ? true : false;
					}
				}
			}
			catch (Exception)
			{
			}
			if (fipsEnabled)
			{
				await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.FIPSError, Resources.FIPSErrorTitle, MBType.Ok, MessageBoxImage.Exclamation);
				Shutdown();
			}
		}
		
		public DelegateCommand OnOpenReport { get; private set; }
		private void OnOpenReportCommand()
		{
			// With nothing selected, the list simply closes.
			CurrentSelectedReport?.Open();
			ShowReportList = false;
		}

		public DelegateCommand OnCancelReportList { get; private set; }
		private void OnCancelReportListCommand()
		{
			ShowReportList = false;
		}


		public DelegateCommand OnPolicyOK { get; private set; }
		/// <summary>
		/// The popup closes before the selection is published, so subscribers see it already
		/// closed.
		/// </summary>
		private void OnPolicyOKCommand()
		{
			IsPolicyPopupOpen = false;

			// When the checkbox is off, the selection is published as null: no policy file.
			if (!UsePolicyFile)
			{
				_eventAggregator.GetEvent<PolicySelected>().Publish(null);
			}
			else
			{
				_eventAggregator.GetEvent<PolicySelected>().Publish(PolicyName);
			}
		}

		public DelegateCommand OnPolicyCancel { get; private set; }
		/// <summary>
		/// Changes made in the popup are dropped from the reply. For example, a request with a.pol,
		/// a browse to b.pol, then Cancel publishes a.pol; PolicyName still holds b.pol locally.
		/// </summary>
		private void OnPolicyCancelCommand()
		{
			IsPolicyPopupOpen = false;
			// Cancel answers with the policy that was asked with, so the requester keeps it.
			_eventAggregator.GetEvent<PolicySelected>().Publish(string.IsNullOrEmpty(_requestedPolicyPath) ? null : new PolicyFileName(_requestedPolicyPath));
		}


		public DelegateCommand OnPolicyBrowse { get; private set; }
		private void OnPolicyBrowseCommand()
		{
			 OpenFileDialog ofd = CreatePolicyFileDialog("Select Policy File");
			var result = ofd.ShowDialog();

			// ShowDialog returns bool?, and only true takes the chosen file; cancel keeps the
			// previous PolicyName.
			if (result == true)
			{
				PolicyName = new PolicyFileName(ofd.FileName);
			}
		}

		/// <summary>
		/// Starting folder: the app-data policy folder when no policy is set, the policy's FilePath
		/// when it has one, and null otherwise, which leaves the choice to the dialog.
		/// </summary>
		private OpenFileDialog CreatePolicyFileDialog(string title)
		{
			string path = null;
			if (PolicyName == null)
			{
				path = _Path;
			}
			else if (!string.IsNullOrEmpty(PolicyName.FilePath))
			{
				path = PolicyName.FilePath;
			}

			var fileDlg = new OpenFileDialog()
			{
				RestoreDirectory = true,
				InitialDirectory = path,
				DefaultExt = ".pol",
				Filter = "Policy Files (*.pol)|*.pol",
				Title = title,
			};
			return fileDlg;
		}

		/// <summary>
		/// Both handlers keep the two region flags opposite, so exactly one of the service list and
		/// the policy editor is visible.
		/// </summary>
		private void OnShowServices(bool showServices)
		{
			ShowServiceListRegion = showServices;
			ShowPolicyEditorRegion = !showServices;
		}

		private void OnShowPolicyEditor(bool showPolicyEditor)
		{
			ShowServiceListRegion = !showPolicyEditor;
			ShowPolicyEditorRegion = showPolicyEditor;
		}

		/// <summary>
		/// Queries WMI's Win32_ComputerSystem for this machine and returns PartOfDomain, treating a
		/// missing value as false. A WMI failure in Get throws out of this method.
		/// </summary>
		public static bool IsDomainMember()
		{
			// Check to see if it's on the domain
			using (ManagementObject computerSystem = new ManagementObject(string.Format("Win32_ComputerSystem.Name='{0}'", Environment.MachineName)))
			{
				computerSystem.Get();
				var part = computerSystem["PartOfDomain"];
				if (part != null && ((bool?)part) == true)
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// Binds to the domain with the supplied credentials and looks for the user among the
		/// admins group's members; GetMembers(true) includes nested groups. The account name match
		/// ignores case, and only a member then has the credentials validated. Any exception
		/// returns false.
		/// </summary>
		public static bool DomainAuthentication(string username, string password, string domainName)
		{
			try
			{
				using (var key = new PrincipalContext(ContextType.Domain, domainName, username, password))
				{
					var group = GroupPrincipal.FindByIdentity(key, IdentityType.Name, "PCmover Admins");
					if (group != null)
					{
						foreach (var p in group.GetMembers(true))
						{
							if (string.Equals(p.SamAccountName, username, StringComparison.CurrentCultureIgnoreCase))
							{
								return key.ValidateCredentials(username, password);
							}
						}
						group.Dispose();
					}
					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Off a domain this returns false. On a domain it returns true when the admins group
		/// exists and false when it does not. If the lookup throws, for example because the domain
		/// cannot be reached, it returns true, so logon is still required.
		/// </summary>
		public static bool ShouldAuthenticate()
		{
			if (IsDomainMember())
			{
				try
				{
					var grp = GroupPrincipal.FindByIdentity(new PrincipalContext(ContextType.Domain), "PCmover Admins");
					if (grp != null)
					{
						// good, administrator wants to use PCmover Admins
						return true;
					}
					return false;
				}
				catch
				{
					return true;
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Lists top-level .pdf files first, then .csv files. The file names are gathered in full
		/// before any are added, so a bad or missing path leaves an empty list and keeps the report
		/// list hidden.
		/// </summary>
		private void OnShowReports(string path)
		{
			try
			{
				ReportsList = new ObservableCollection<Reports>();
				var patterns = new List<string>();
				patterns.Add("*.pdf");
				patterns.Add("*.csv");
				foreach (var r in patterns.ToArray().SelectMany(f => Directory.GetFiles(path, f)).ToArray())
				{
					ReportsList.Add(new Reports(r));
				}

				ShowReportList = true;
			}
			catch (Exception)
			{
			}
		}

		public ObservableCollection<PolicyFileName> Files
		{
			get
			{
				return (_Files);
			}
			private set
			{
				SetProperty(ref _Files, value);
			}
		}

		public bool IsPolicyPopupOpen
		{
			get
			{
				return (_IsPolicyPopupOpen);
			}
			private set
			{
				SetProperty(ref _IsPolicyPopupOpen, value);
			}
		}

		public PolicyFileName CurrentSelectedFile
		{
			get
			{
				return (_CurrentSelectedFile);
			}
			// A null selection, such as a cleared list, is ignored, so it never erases PolicyName;
			// a real selection updates PolicyName first.
			set
			{
				if (value == null)
				{
					return;
				}
				PolicyName = value;
				SetProperty(ref _CurrentSelectedFile, value);
			}
		}

		public PolicyFileName PolicyName
		{
			get
			{
				return (_PolicyName);
			}
			// Null is ignored, so once set a policy can only be replaced; "no policy" is expressed
			// by UsePolicyFile instead.
			set
			{
				if (value == null)
				{
					return;
				}
				SetProperty(ref _PolicyName, value);
			}
		}

		/// <summary>
		/// Splits PolicyPath on the path separator; for example, "C:\a;;C:\b" yields three entries
		/// and the empty one is skipped. Each folder is scanned at top level only, and one that is
		/// missing or unreadable is skipped silently. When the variable is unset, Files keeps its
		/// previous collection.
		/// </summary>
		public void GetPolicies()
		{
			string enviro = Environment.GetEnvironmentVariable("PolicyPath", EnvironmentVariableTarget.User);
			if (enviro != null)
			{
				string[] paths = enviro.Split(Path.PathSeparator);
				Files = new ObservableCollection<PolicyFileName>();
				foreach (string path in paths)
				{
					if (!string.IsNullOrEmpty(path))
					{
						try
						{
							foreach (string file in Directory.GetFiles(path, "*.pol"))
							{
								Files.Add(new PolicyFileName(file));
							}
						}
						catch (Exception)
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// True only when the machine-wide value exists and is a non-empty string; a missing key or
		/// any read error gives false.
		/// </summary>
		private bool IsDefaultPolicy()
		{
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_policySettingsKeyPath))
				{
					if (key != null)
					{
						var value = key.GetValue(_defaultPolicyPathValueName);
						if (value!=null && !string.IsNullOrEmpty(value.ToString()))
						{
							return true;
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return false;
		}
	}
}
