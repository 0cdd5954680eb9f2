/*
 * Edits the advanced section of the policy: drive mappings, file filters and grouped miscellaneous
 * migration settings. The bound DriveMapping and FileFilters collections are rebuilt from
 * policy.sectionAdvancedPolicy after changes, and commands look up the matching policy item by
 * name, ignoring case, before changing it. Drive and filter edits go through popups whose Ok
 * commands treat a null selection as an add and a set selection as an edit. Filter Ok validates
 * the spec and warns on broad patterns, which pass only after Yes; each change calls SetTabImage
 * to recompute IsModified.
 */
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Popups;
using Unity;
using PCmover.Infrastructure;
using Prism.Commands;
using Prism.Events;
using System.Windows;
using System.Windows.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

using PcmBrandUI;

namespace PolicyEditorModule.ViewModels
{
	/// <summary>
	/// View Model for Advanced tab in the Policy Editor
	/// </summary>
	public class AdvancedTabViewModel : TabViewModelBase
	{
		/// <summary>
		/// Set only by the Yes command; changing FileSpec, opening or closing the filter popup, or
		/// No clears it, so an override covers only the spec shown when Yes was pressed.
		/// </summary>
		private bool _AllowBadFilter = false;
		#region Private fields for Public Properties
		public string _OldDriveLocation;
		public string _NewDriveLocation;
		private bool _IsDrivePopupOpen;
		private bool _IsDriveExcluded;
		private bool _IsFilterPopupOpen;
		private string _FileSpec;
		private string _Target;
		private bool? _Transfer;
		private Brush _FileSpecBorder;
		private Brush _TargetBorder;
		private ObservableCollection<UIDrivePair> _DriveMapping;
		private UIDrivePair _SelectedDrive;
		private ObservableCollection<FileFilter> _FileFilters;
		private FileFilter _SelectedFilter;
		private bool _ShowErrorButtons;
		private string _ErrorMsg;
		private ObservableCollection<MiscSettingsGroupData> _MiscSettingsGroups;

		#endregion

		#region Public Properties
		public string OldDriveLocation
		{
			get { return _OldDriveLocation; }
			set
			{
				// Accepts only an empty string or a single letter and silently keeps the old value
				// otherwise: "D" is stored, "D:" and "1" are not.
				if (value.Length > 1) return;

				if (value != string.Empty)
					if (!value.All(char.IsLetter)) return;

				SetProperty(ref _OldDriveLocation, value);
				// Ok in the drive popup is enabled only while this holds a letter.
				OnDriveMappingChanged.RaiseCanExecuteChanged();
			}
		}

		public string NewDriveLocation
		{
			get { return _NewDriveLocation; }
			set => SetProperty(ref _NewDriveLocation, value);
		}

		public bool IsDrivePopupOpen
		{
			get { return _IsDrivePopupOpen; }
			set
			{
				// Add, Edit and Remove are all disabled while the drive popup is open, so each is
				// re-evaluated.
				SetProperty(ref _IsDrivePopupOpen, value);
				OnDriveAdd.RaiseCanExecuteChanged();
				OnDriveEdit.RaiseCanExecuteChanged();
				OnDriveRemove.RaiseCanExecuteChanged();
			}
		}

		public bool IsDriveExcluded
		{
			get { return _IsDriveExcluded; }
			set => SetProperty(ref _IsDriveExcluded, value);
		}

		public bool IsFilterPopupOpen
        {
			get { return _IsFilterPopupOpen; }
			set
            {
				// Opening or closing starts with no override and a normal border; the error text
				// is cleared by the FileSpec setter instead.
				_AllowBadFilter = false;
				FileSpecBorder = Brushes.Black;
				SetProperty(ref _IsFilterPopupOpen, value);
			}
		}

		public string FileSpec
		{
			get { return _FileSpec; }
			set
            {
				// Any edit of the spec withdraws an earlier Yes and clears the error, which
				// re-enables Ok and makes the next Ok check the new text.
				_AllowBadFilter = false;
				ErrorMsg = string.Empty;
				SetProperty(ref _FileSpec, value);
            }
		}

		public string Target
		{
			get { return _Target; }
			set => SetProperty(ref _Target, value);
		}

		public bool? Transfer
		{
			get { return _Transfer; }
			set => SetProperty(ref _Transfer, value);
		}

		public Brush FileSpecBorder
		{
			get { return _FileSpecBorder; }
			private set => SetProperty(ref _FileSpecBorder, value);
		}

		public Brush TargetBorder
		{
			get { return _TargetBorder; }
			private set => SetProperty(ref _TargetBorder, value);
		}

		public ObservableCollection<UIDrivePair> DriveMapping
		{
			get { return _DriveMapping; }
			private set => SetProperty(ref _DriveMapping, value);
		}

		public UIDrivePair SelectedDrive
        {
			get { return _SelectedDrive; }
			set
            {
				SetProperty(ref _SelectedDrive, value);
				OnDriveAdd.RaiseCanExecuteChanged();
				OnDriveEdit.RaiseCanExecuteChanged();
				OnDriveRemove.RaiseCanExecuteChanged();
			}
        }

		public ObservableCollection<FileFilter> FileFilters
		{
			get { return _FileFilters; }
			private set => SetProperty(ref _FileFilters, value);
		}

		public FileFilter SelectedFilter
		{
			get { return _SelectedFilter; }
			set
            {
				SetProperty(ref _SelectedFilter, value);
				OnFileFilterEdit.RaiseCanExecuteChanged();
				OnFileFilterRemove.RaiseCanExecuteChanged();
			}
		}

		public bool ShowErrorButtons
		{
			get { return _ShowErrorButtons; }
			set => SetProperty(ref _ShowErrorButtons, value);
		}

		public string ErrorMsg
        {
			get { return _ErrorMsg; }
			set => SetProperty(ref _ErrorMsg, value);
        }

		public ObservableCollection<MiscSettingsGroupData> MiscSettingsGroups
		{
			get { return _MiscSettingsGroups; }
			// The name passed to SetPolicyProperty is that of the policy member, MigModSettings,
			// not of this property.
			set => SetPolicyProperty("MigModSettings", policy.sectionAdvancedPolicy, ref _MiscSettingsGroups, value);
		}
		#endregion

		public AdvancedTabViewModel(IUnityContainer container, IEventAggregator eventAggregator)
			: base(container, eventAggregator)
		{
			Title = Properties.Resources.ATitle;
			BoxUri = "/PolicyEditorModule;component/Assets/BoxLarge.png";


			DriveMapping = new ObservableCollection<UIDrivePair>();
			FileFilters = new ObservableCollection<FileFilter>();

			OnFileFilterAdd = new DelegateCommand(OnFileFilterAddCommand, CanOnFileFilterAddCommand);
			OnFileFilterEdit = new DelegateCommand(OnFileFilterEditCommand, CanOnFileFilterEditCommand);
			OnFileFilterRemove = new DelegateCommand(OnFileFilterRemoveCommand, CanOnFileFilterRemoveCommand);
			OnFileFilterUp = new DelegateCommand(OnFileFilterUpCommand, CanOnFileFilterUpCommand);
			OnFileFilterDown = new DelegateCommand(OnFileFilterDownCommand, CanOnFileFilterDownCommand);
			OnFileFilterOk = new DelegateCommand(OnFileFilterOkCommand, CanOnFileFilterOkCommand);
			OnFileFilterCancel = new DelegateCommand(OnFileFilterCancelCommand, CanOnFileFilterCancelCommand);
			OnDriveAdd = new DelegateCommand(OnDriveAddCommand, CanOnDriveAddCommand);
			OnDriveEdit = new DelegateCommand(OnDriveEditCommand, CanOnDriveEditCommand);
			OnDriveRemove = new DelegateCommand(OnDriveRemoveCommand, CanOnDriveRemoveCommand);
			OnDriveMappingChanged = new DelegateCommand(OnDriveMappingChangedCommand, CanOnDriveMappingChangedCommand);
			OnDriveMappingCanceled = new DelegateCommand(OnDriveMappingCanceledCommand, CanOnDriveMappingCanceledCommand);
			OnFileFilterYes = new DelegateCommand(OnFileFilterYesCommand, CanOnFileFilterYesCommand);
			OnFileFilterNo = new DelegateCommand(OnFileFilterNoCommand, CanOnFileFilterNoCommand);
			OnChangeMiscSettings = new DelegateCommand<MiscSettingData>(OnChangeMiscSettingsCommand, CanOnChangeMiscSettingsCommand);

			FileSpecBorder = Brushes.Black;
			TargetBorder = Brushes.Black;
			ShowErrorButtons = false;
			ErrorMsg = "";

			HelpHtml = Properties.Resources.UiAHelpTop;
			HelpURL = Properties.Resources.UiAHelpURL;
			HelpBottom = Properties.Resources.UiAHelpBottom;
		}

		public override void RefreshPage(bool setDefault)
		{
			var policyToUse = setDefault ? UnchangedPolicy : policy;

			// Drive pairs are rebuilt from the chosen policy; with setDefault the current policy
			// then gets new DrivePair objects copied from them, so it shares none with
			// UnchangedPolicy.
			UpdateUIDrivePairs(policyToUse);
			if (setDefault)
			{
				policy.sectionAdvancedPolicy.DriveMapping = new List<DrivePair>();
				foreach (var p in DriveMapping)
				{
					policy.sectionAdvancedPolicy.DriveMapping.Add(new DrivePair() { OldDrive = p.OldDrive, NewDrive = p.NewDrive });
				}
			}

			FileFilters = new ObservableCollection<FileFilter>(policyToUse.sectionAdvancedPolicy.FileFilters);
			if (setDefault)
			{
				// The list is new and holds FileFilter copies, so later edits do not change
				// UnchangedPolicy's objects.
				policy.sectionAdvancedPolicy.FileFilters = new List<FileFilter>();
				foreach (var p in FileFilters)
				{
					policy.sectionAdvancedPolicy.FileFilters.Add(new FileFilter(p.filter, p.transfer, p.target));
				}
				// Rebinding to the copies makes later edits through the grid and popup change the
				// current policy's objects.
				FileFilters = new ObservableCollection<FileFilter>(policy.sectionAdvancedPolicy.FileFilters);
			}

			// An empty settings list is filled with defaults; this writes into whichever policy
			// was chosen, UnchangedPolicy included.
			if (policyToUse.sectionAdvancedPolicy.MigModSettings.Count == 0 )
				policyToUse.sectionAdvancedPolicy.MigModSettings = DefaultPolicy.SectionAdvancedPolicy.GetDefaultMigmodSettings();

			MiscSettingsGroups = policyToUse.sectionAdvancedPolicy.MigModSettings;

			if (setDefault)
			{
				// With setDefault the settings become a fresh default list rather than
				// UnchangedPolicy's list.
				MiscSettingsGroups = DefaultPolicy.SectionAdvancedPolicy.GetDefaultMigmodSettings();
			}

			SetTabImage();

			// Notifies listeners under the method's own name that a reload has finished.
			RaisePropertyChanged(nameof(RefreshPage));
		}

		protected override void SetTabImage()
		{
			IsModified = Changed(UnchangedPolicy?.sectionAdvancedPolicy, policy?.sectionAdvancedPolicy) ;
		}


		/// <summary>
		/// Replaces the collection rather than clearing it. OldDrive keeps only its first
		/// character, so "D:\" shows as "D", and Selected is true only when NewDrive is non-empty,
		/// since an empty one marks an excluded drive.
		/// </summary>
		public void UpdateUIDrivePairs(DefaultPolicy policyToUse)
		{
			DriveMapping = new ObservableCollection<UIDrivePair>();
			//
			// Add the Drive Mapping objects
			//
			foreach (var p in policyToUse.sectionAdvancedPolicy.DriveMapping)
			{
				var uiDrive = new UIDrivePair
				{
					OldDrive = p.OldDrive.Substring(0, 1),
					NewDrive = p.NewDrive,
					Selected = !string.IsNullOrEmpty(p.NewDrive)
				};
				DriveMapping.Add(uiDrive);
			}
		}

		#region Command UI Actions
		//
		// File filter and traget command actions
		//

		private FileFilter Findfilter(string filter)
		{
			// Returns the first filter in the current policy whose name matches ignoring case, or
			// null.
			FileFilter result = null;
			foreach (var p in policy.sectionAdvancedPolicy.FileFilters)
			{
				if (p.filter.Equals(filter, StringComparison.OrdinalIgnoreCase))
				{
					result = p;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Plain substring test, case-sensitive: "C:\data\*.ini" contains "*.ini", but "*.INI" does
		/// not.
		/// </summary>
		public static bool ContainsAny(string haystack, params string[] needles)
		{
			foreach (string needle in needles)
			{
				if (haystack.Contains(needle))
					return true;
			}

			return false;
		}

		public DelegateCommand OnFileFilterAdd { get; private set; }
		private bool CanOnFileFilterAddCommand()
		{
			return true;
		}

		/// <summary>
		/// Clearing the selection makes Ok find no existing filter, so the popup result is added as
		/// a new one.
		/// </summary>
		private void OnFileFilterAddCommand()
		{
			FileSpec = "";
			Transfer = false;
			Target = "";
			SelectedFilter = null;
			IsFilterPopupOpen = true;
		}

		public DelegateCommand OnFileFilterEdit { get; private set; }
		private bool CanOnFileFilterEditCommand()
		{
			return SelectedFilter != null;
		}

		private void OnFileFilterEditCommand()
		{
			// Ok later locates the filter to change by SelectedFilter's name.
			FileSpec = SelectedFilter.filter;
			Transfer = SelectedFilter.transfer;
			Target = SelectedFilter.target;
			IsFilterPopupOpen = true;
		}

		public DelegateCommand OnFileFilterRemove { get; private set; }
		private bool CanOnFileFilterRemoveCommand()
		{
			return SelectedFilter != null;
		}

		private void OnFileFilterRemoveCommand()
		{
			//
			// Even though we now get the filter from the selected Uigrid (the UI owns the item) 
			// we get the filter from our model to make sure they are literally the same
			//
			foreach( var p in policy.sectionAdvancedPolicy.FileFilters)
			{
				// Only the first name match is removed; the break is needed because removing from
				// the list being enumerated would make the next iteration throw.
				if (p.filter.Equals( SelectedFilter.filter, StringComparison.OrdinalIgnoreCase)) 
				{
					policy.sectionAdvancedPolicy.FileFilters.Remove(p);
					// A new collection is built from the policy list so the grid matches it.
					FileFilters = new ObservableCollection<FileFilter>(policy.sectionAdvancedPolicy.FileFilters);
					break;
				}
			}

			SetTabImage();
		}

		public DelegateCommand OnFileFilterUp { get; private set; }
		private bool CanOnFileFilterUpCommand()
		{
			return true;
		}

		private void OnFileFilterUpCommand()
		{
		}

		public DelegateCommand OnFileFilterDown { get; private set; }
		private bool CanOnFileFilterDownCommand()
		{
			return true;
		}

		private void OnFileFilterDownCommand()
		{
		}

		public DelegateCommand OnFileFilterOk { get; private set; }
		private bool CanOnFileFilterOkCommand()
		{
			// Ok stays disabled while an error or warning message is shown.
			return ErrorMsg == "";
		}

		private void OnFileFilterOkCommand()
		{
			//
			// Make sure this is a valid wild card filespec
			//
			string strFilespec = FileSpec.Trim();
			// Checks run in order: empty or forbidden characters, then wildcards in the folder
			// part, then broad patterns; the first failure sets a red border and a message and
			// leaves the popup open.
			var chars = new[] { '"', '<', '>', '/', '|' };
			var index = strFilespec.IndexOfAny(chars);
			if (string.IsNullOrEmpty(strFilespec) || index != -1)
			{
				FileSpecBorder = Brushes.Red;
				ErrorMsg = Properties.Resources.AFilterError1;
				return;
			}

			//  The file name is disallowed if any of these characters appear in the wildcard expression after the '\' separator.
			var lastslash = strFilespec.LastIndexOf('\\');
			if (lastslash != -1)
			{
				// Example: "C:\Te*\a.txt" has '*' at 5 before the last backslash at 6 and is
				// rejected; "C:\Temp\*.txt" has it at 8, after the backslash at 7, and passes.
				index = strFilespec.IndexOfAny( new char[] { '*', '?' });
				if ( index != -1 && index < lastslash)
				{
					FileSpecBorder = Brushes.Red;
					ErrorMsg = Properties.Resources.AFilterError2;
					return;
				}
			}

			if (!_AllowBadFilter)
			{

				//
				// Warn any filter where could impact filesystem 
				// If it has any of these items in the filter it could cause loss of files or system corruption.
				//
				var dangerousFilters = new string[] { "*.*", "*.???", "*.ini", "*.dll", "*.exe" };
				if (ContainsAny(strFilespec, dangerousFilters))
				{
					FileSpecBorder = Brushes.Red;

					ErrorMsg = Properties.Resources.AFilterError3;
					// Returning here keeps the popup open with Yes and No shown; after Yes,
					// pressing Ok again skips this block.
					ShowErrorButtons = true;
					return;        //  2021-08-31, allow reject of bad filter
				}
			}

			//
			// Check if we are editing an existing file filter (the selected one)
			// Get the filter from our model to make sure they are literally the same
			//
			FileFilter existingFilter = policy.sectionAdvancedPolicy.FileFilters.FirstOrDefault( x => (x.filter.ToUpper() == SelectedFilter?.filter.ToUpper() ));

			//
			// Add or edit the filter
			//
			if (existingFilter == null)
			{
				// The same instance goes into both lists, so later in-place edits show in the grid
				// and the policy alike.
				existingFilter = new FileFilter(FileSpec, Transfer, Target);

				FileFilters.Add(existingFilter);
				policy.sectionAdvancedPolicy.FileFilters.Add(existingFilter);
			}
			else
			{
				existingFilter.filter = FileSpec;
				existingFilter.transfer = Transfer;
				existingFilter.target = Target;
			}

			SetTabImage();
			// Closing also clears any Yes override through the setter.
			IsFilterPopupOpen = false;
		}

		public DelegateCommand OnFileFilterCancel { get; private set; }
		private bool CanOnFileFilterCancelCommand()
		{
			return true;
		}

		private void OnFileFilterCancelCommand()
		{
			IsFilterPopupOpen = false;
		}

		public DelegateCommand OnDriveAdd { get; private set; }
		private bool CanOnDriveAddCommand()
		{
			return !_IsDrivePopupOpen;
		}

		private void OnDriveAddCommand()
		{
			OldDriveLocation = string.Empty;
			NewDriveLocation = string.Empty;
			IsDriveExcluded = false;
			// Clearing the selection means Ok finds no existing mapping and adds a new one.
			SelectedDrive = null;

			IsDrivePopupOpen = true;
		}

		public DelegateCommand OnDriveEdit { get; private set; }
		private bool CanOnDriveEditCommand()
		{
			//
			// The button is enabled when a drive is selected
			//
			return SelectedDrive != null && !_IsDrivePopupOpen;
		}

		private void OnDriveEditCommand()
		{
			OldDriveLocation = SelectedDrive.OldDrive;
			NewDriveLocation = SelectedDrive.NewDrive;
			// An empty target marks an excluded drive, so the popup opens with the exclusion set.
			IsDriveExcluded = string.IsNullOrEmpty(SelectedDrive.NewDrive);
			
			IsDrivePopupOpen = true;
		}

		public DelegateCommand OnDriveRemove { get; private set; }
		private bool CanOnDriveRemoveCommand()
		{
			return SelectedDrive != null && !_IsDrivePopupOpen;
		}

		private void OnDriveRemoveCommand()
		{
			//
			// Even though we now get the drivemap list from the selected Uigrid (the UI owns the item) 
			// we get the drive map from our model to make sure they are literally the same
			//
			var drive = policy.sectionAdvancedPolicy.DriveMapping.FirstOrDefault(x => (x.OldDrive.ToUpper().Substring(0, 1) == SelectedDrive?.OldDrive.ToUpper()));
			if (drive != null)  policy.sectionAdvancedPolicy.DriveMapping.Remove(drive);
			// Rebuilding from the policy keeps the grid in step with the removal.
			UpdateUIDrivePairs(policy);

			SetTabImage();
		}

		public DelegateCommand OnDriveMappingChanged { get; private set; }
		private bool CanOnDriveMappingChangedCommand()
		{
			return !string.IsNullOrEmpty(OldDriveLocation);
		}

		private void OnDriveMappingChangedCommand()
		{
			//
			// Expand any (single) letter to a drive root
			//
			if (!IsDriveExcluded && !string.IsNullOrWhiteSpace(NewDriveLocation))
			{
				NewDriveLocation = NewDriveLocation.Trim();

				// single letter
				// add drive : to single letter
				
				if( NewDriveLocation.Length == 1 && char.IsLetter(NewDriveLocation[0]) )
					NewDriveLocation += ":\\";

				// ended with : because disk driver default to current folder if no \ is present
				if (NewDriveLocation.EndsWith(":")) NewDriveLocation += "\\";

				// On an invalid path the message box is started without awaiting and the popup
				// stays open for correction.
				if (!IsValidPath(NewDriveLocation))
				{
					WPFMessageBox.ShowDialogAsync(container, eventAggregator, Properties.Resources.AInvalidDestination, Properties.Resources.AInvalidPath, PopupEvents.MBType.OK, MessageBoxImage.Exclamation, MessageBoxResult.None).ConfigureAwait(false);
					return;
				}
			}

			//
			// We are now editing an existing existing drive mapping (the one selected) or we will add a new
			//
			// Get the drive from our model to make sure they are literally the same
			//
			var drive = policy.sectionAdvancedPolicy.DriveMapping.FirstOrDefault(x => (x.OldDrive.ToUpper().Substring(0, 1) == SelectedDrive?.OldDrive.ToUpper()));
			if (drive == null)
			{
				var pair = new DrivePair();
				// The letter is stored as an upper-case root, e.g. "c" becomes "C:\"; an excluded
				// drive gets an empty NewDrive.
				pair.OldDrive = OldDriveLocation.ToUpper() + ":\\";
				pair.NewDrive = IsDriveExcluded ? "" : NewDriveLocation;

				policy.sectionAdvancedPolicy.DriveMapping.Add(pair);
			}
			else
			{
				drive.OldDrive = OldDriveLocation.ToUpper() + ":\\";
				drive.NewDrive = IsDriveExcluded ? "" : NewDriveLocation;
			}
			UpdateUIDrivePairs(policy);

			SetTabImage();
			IsDrivePopupOpen = false;
		}

		public DelegateCommand OnDriveMappingCanceled { get; private set; }
		private bool CanOnDriveMappingCanceledCommand()
		{
			return true;
		}

		private void OnDriveMappingCanceledCommand()
		{
			IsDrivePopupOpen = false;
		}

		public DelegateCommand OnFileFilterYes { get; }
		private bool CanOnFileFilterYesCommand()
		{
			return true;
		}

		private void OnFileFilterYesCommand()
		{
			// Accepting the warning does not save the filter; the user presses Ok again, and
			// clearing ErrorMsg is what re-enables it.
			_AllowBadFilter = true;
			ErrorMsg = string.Empty;
			ShowErrorButtons = false;
		}

		public DelegateCommand OnFileFilterNo { get; }
		private bool CanOnFileFilterNoCommand()
		{
			return true;
		}

		private void OnFileFilterNoCommand()
		{
			// Rejecting keeps the popup open with the spec unchanged, so a later Ok warns again
			// unless the spec is edited.
			_AllowBadFilter = false;
			ErrorMsg = string.Empty;
			ShowErrorButtons = false;
			FileSpecBorder = Brushes.Black;

		}

		public DelegateCommand<MiscSettingData> OnChangeMiscSettings { get; private set; }
		private bool CanOnChangeMiscSettingsCommand(MiscSettingData arg)
		{
			return true;
		}

		/// <summary>
		/// Finds the group holding arg in the bound groups, then the policy group and setting with
		/// the same names, and recomputes IsModified.
		/// </summary>
		private void OnChangeMiscSettingsCommand(MiscSettingData arg)
		{
			var group = MiscSettingsGroups.FirstOrDefault(x => x.Settings.Contains(arg));

			//
			// Even though we now get the settings list from the selected Uigrid (the UI owns the item) 
			// we get the setting from our model to make sure they are literally the same
			//
			var groupPolicy = policy.sectionAdvancedPolicy.MigModSettings.FirstOrDefault(x => x.Name == group.Name);
			var setting = groupPolicy?.Settings.FirstOrDefault(x => x.Name == arg.Name);
			if (setting != null)
			{
				setting = arg;
			}
			SetTabImage();
		}
		#endregion
		/// <summary>
		/// Any exception from resolving the path counts as invalid. The root, with slashes trimmed,
		/// must keep some characters: "E:\" gives "E:" and passes, while "\Data" gives an empty
		/// root and a relative "Data" has none.
		/// </summary>
		private bool IsValidPath(string path)
		{

			string fullPath;
			string root;

			try
			{
				fullPath = Path.GetFullPath(path);
				root = Path.GetPathRoot(path);
			}
			catch (Exception)
			{
				return false;
			}

			// removes any \ and / so admin:// resolves to admin:, and checks there are some chars after this
			return string.IsNullOrEmpty(root.Trim(new[] { '\\', '/' })) == false;
		}            				 		
	}
}
