/*
 * Edits the find-PC page section of a policy: whether the page is shown, a target machine name,
 * two direct Wi-Fi flags, and a list of source-to-target machine pairs. RefreshPage loads every
 * value from either the working or the unchanged policy. Most setters hand the value to
 * SetPolicyProperty along with findPCPagePolicy. Delegate commands add, edit, remove or CSV-import
 * pairs, and IsMachinePopupOpen decides which of them may run. Sources are compared
 * case-insensitively so that each source appears once. Once a refresh has finished, the page is
 * forced visible whenever there are no mappings and no target name.
 */
using Prism.Commands;
using Prism.Events;
using Elretra.Tools.Popups;
using Unity;
using PCmover.Infrastructure;
using static PCmover.Infrastructure.DefaultPolicy;
using PolicyEditorModule.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;

namespace PolicyEditorModule.ViewModels
{
    public class FindPCPageTabViewModel : TabViewModelBase
    {
        /// <summary>
        /// Stays false until RefreshPage has loaded every value, so CheckAutoNavigation ignores the
        /// setter calls made while loading and does not force IsPageDisplayed from a half-loaded
        /// state.
        /// </summary>
        private bool _RefreshComplete;
        private bool _IsPageDisplayed;
        private string _TargetMachineName;
        private bool _AllowDirectWifi;
        private bool _DirectWifiOnly;

        /// <summary>
        /// Holds the last path chosen for import, so the next import dialog opens in that folder
        /// with that file name.
        /// </summary>
        private string ImportFile = "";

        public bool IsGovEdition => policy?.PolicyType == DefaultPolicy.DefaultType.Government;

        public bool IsPageDisplayed 
        { 
            get { return _IsPageDisplayed; }
            set { SetPolicyProperty(nameof(IsPageDisplayed), policy.findPCPagePolicy, ref _IsPageDisplayed, value); }
        }
        /// <summary>
        /// True when there is at least one mapping or a non-blank target name; a null collection
        /// compares as not greater than zero, so the result then depends on the name alone.
        /// </summary>
        public bool CanAutoNavigate => MachineMappings?.Count > 0 || !string.IsNullOrWhiteSpace(TargetMachineName);

        public string TargetMachineName
        {
            get { return _TargetMachineName; }
            // Clearing the name with no mappings left makes CheckAutoNavigation force the page
            // visible; OnRemoveTarget is re-queried because its enablement depends on the name.
            set { SetPolicyProperty(nameof(TargetMachineName), policy.findPCPagePolicy, ref _TargetMachineName, value); CheckAutoNavigation(); OnRemoveTarget.RaiseCanExecuteChanged(); }
        }
        public bool AllowDirectWifi
        {
            get { return _AllowDirectWifi; }
            set { SetPolicyProperty(nameof(AllowDirectWifi), policy.findPCPagePolicy, ref _AllowDirectWifi, value); }
        }
        public bool DirectWifiOnly
        {
            get { return _DirectWifiOnly; }
            set { SetPolicyProperty(nameof(DirectWifiOnly), policy.findPCPagePolicy, ref _DirectWifiOnly, value); }
        }

        private bool _IsMachinePopupOpen;
        public bool IsMachinePopupOpen
        {
            get { return _IsMachinePopupOpen; }
            set 
            {
                // An open popup disables add, edit and remove, so only one mapping edit can be in
                // progress at a time.
                SetProperty(ref _IsMachinePopupOpen, value, nameof(IsMachinePopupOpen));
                OnMachineAdd.RaiseCanExecuteChanged();
                OnMachineEdit.RaiseCanExecuteChanged();
                OnMachineRemove.RaiseCanExecuteChanged();
            }
        }

        private IList _SelectedValues;
        public IList SelectedValues
        {
            get { return _SelectedValues; }
            set
            {
                SetProperty(ref _SelectedValues, value, nameof(SelectedValues));
                OnMachineEdit.RaiseCanExecuteChanged();
            }
        }

        private ObservableCollection<MachinePair> _MachineMappings;
        public ObservableCollection<MachinePair> MachineMappings
        {
            get { return _MachineMappings; }
            private set
            {
                // Stored under the policy name "MachinePairs" while change notification uses
                // MachineMappings; only replacing the collection passes through here, while
                // in-place Add/Remove elsewhere does not.
                SetPolicyProperty("MachinePairs", policy.findPCPagePolicy, ref _MachineMappings, value, nameof(MachineMappings));
                CheckAutoNavigation();
            }
        }

        private MachinePair _SelectedMachinePair;
        public MachinePair SelectedMachinePair
        {
            get
            {
                return _SelectedMachinePair;
            }
            set
            {
                SetProperty(ref _SelectedMachinePair, value, nameof(SelectedMachinePair));
                OnMachineEdit.RaiseCanExecuteChanged();
                OnMachineRemove.RaiseCanExecuteChanged();
                OnMachineMappingChanged.RaiseCanExecuteChanged();
            }
        }

        private string _SourcePC;
        public string SourcePC
        {
            get
            {
                return _SourcePC;
            }
            set
            {
                SetProperty(ref _SourcePC, value, nameof(SourcePC));
                OnMachineMappingChanged.RaiseCanExecuteChanged();
            }
        }

        private string _TargetPC;
        public string TargetPC
        {
            get { return _TargetPC; }
            set
            {
                SetProperty(ref _TargetPC, value, nameof(TargetPC));
                OnMachineMappingChanged.RaiseCanExecuteChanged();
            }
        }

        private bool _UsingIntel;
        public bool UsingIntel
        {
            get { return _UsingIntel; }
            private set
            { 
                SetProperty(ref _UsingIntel, value, nameof(UsingIntel)); 
            }
        }

        public FindPCPageTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title = Resources.FPCTitle;
            BoxUri = "/PolicyEditorModule;component/Assets/BoxLarge.png";

            //Setup Delegate commands to the ViewModel Commands
            this.OnMachineAdd = new DelegateCommand<MachinePair>(this.OnMachineAddCommand, this.CanOnMachineAddCommand);
            this.OnMachineEdit = new DelegateCommand<MachinePair>(this.OnMachineEditCommand, this.CanOnMachineEditCommand);
            this.OnMachineRemove = new DelegateCommand<MachinePair>(this.OnMachineRemoveCommand, this.CanOnMachineRemoveCommand);
            this.OnMachineMappingChanged = new DelegateCommand(this.OnMachineMappingChangedCommand, this.CanOnMachineMappingChangedCommand);
            this.OnMachineMappingCancelled = new DelegateCommand(this.OnMachineMappingCancelledCommand, this.CanOnMachineMappingCancelledCommand);
            this.OnRemoveTarget = new DelegateCommand(this.OnRemoveTargetCommand, this.CanOnRemoveTargetCommand);
            this.OnImport = new DelegateCommand(this.OnImportCommand, this.CanOnImportCommand);
            HelpURL = Resources.UiFPCHelpURL;
            HelpBottom = Resources.UiFPCHelpBottom;
            UsingIntel = false;
            HelpHtml = Resources.UiFPCHelpTop;
            IsMachinePopupOpen = false;
        }

        public override void RefreshPage(bool setDefault)
        {
            // True resets the tab to the unchanged policy's values; false re-reads the working
            // policy, which is how the commands below resynchronise after editing the list.
            DefaultPolicy P = setDefault ? UnchangedPolicy : policy;
            IsPageDisplayed = P.findPCPagePolicy.IsPageDisplayed;
            TargetMachineName = P.findPCPagePolicy.TargetMachineName;
            AllowDirectWifi = P.findPCPagePolicy.AllowDirectWifi;
            DirectWifiOnly = P.findPCPagePolicy.DirectWifiOnly;
            if (setDefault && MachineMappings != null)
                MachineMappings.Clear();
            // The tab works on its own ObservableCollection built from the policy's pairs,
            // assigned through the setter so it goes to SetPolicyProperty.
            MachineMappings = new ObservableCollection<MachinePair>(P.findPCPagePolicy.MachinePairs);
            _RefreshComplete = true;
            CheckAutoNavigation();
        }

        protected override void SetTabImage()
        {
            IsModified = Changed(UnchangedPolicy?.findPCPagePolicy, policy?.findPCPagePolicy);
        }

        private void CheckAutoNavigation()
        {
            if (!_RefreshComplete)
                return;
            RaisePropertyChanged(nameof(CanAutoNavigate));
            // The page may only stay hidden when something exists for it to navigate with
            // automatically.
            if (!CanAutoNavigate)
                IsPageDisplayed = true;
        }

        #region Delegate Commands

        public DelegateCommand<MachinePair> OnMachineAdd { get; private set; }
        private bool CanOnMachineAddCommand(MachinePair map)
        {
            return !IsMachinePopupOpen;
        }
        /// <summary>
        /// The parameter is unused; clearing the selection makes the popup's confirm step treat its
        /// result as a new pair rather than a replacement.
        /// </summary>
        private void OnMachineAddCommand(MachinePair map)
        {
            SelectedMachinePair = null;
            IsMachinePopupOpen = true;
        }

        public DelegateCommand<MachinePair> OnMachineEdit { get; private set; }
        private bool CanOnMachineEditCommand(MachinePair map)
        {
            // Editing needs exactly one selected item, both as SelectedMachinePair and in
            // SelectedValues.
            return SelectedMachinePair != null && !IsMachinePopupOpen && SelectedValues.Count == 1;
        }
        private void OnMachineEditCommand(MachinePair map)
        {
            // The popup edits copies, so the stored pair stays unchanged until the mapping is
            // confirmed.
            SourcePC = string.Copy(SelectedMachinePair.Source);
            TargetPC = string.Copy(SelectedMachinePair.Target);
            IsMachinePopupOpen = true;
        }

        public DelegateCommand<MachinePair> OnMachineRemove { get; private set; }
        private bool CanOnMachineRemoveCommand(MachinePair map)
        {
            return SelectedMachinePair != null && !IsMachinePopupOpen;
        }
        private async void OnMachineRemoveCommand(MachinePair map)
        {
            // A multi-selection is removed after one confirmation by rebuilding the list and
            // replacing the collection; a single removal deletes the command parameter in place
            // and then refreshes.
            if (SelectedValues.Count > 1)
            {
                var result = await WPFMessageBox.ShowDialogAsync(container, eventAggregator,
                    Properties.Resources.FPCConfirmMultiple, Properties.Resources.CONFIRM, PopupEvents.MBType.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    var newList = new List<MachinePair>(MachineMappings);
                    newList.RemoveAll((x) => SelectedValues.Contains(x));
                    MachineMappings = new ObservableCollection<MachinePair>(newList);
                }
            }
            else
            {
                var result = await WPFMessageBox.ShowDialogAsync(container, eventAggregator,
                    string.Format(Properties.Resources.FPCConfirmMessage, map.Source, map.Target),
                    Properties.Resources.CONFIRM, PopupEvents.MBType.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    MachineMappings.Remove(map);
                    RefreshPage(false);
                }
            }
        }

        public DelegateCommand OnMachineMappingChanged { get; private set; }
        private bool CanOnMachineMappingChangedCommand()
        {
            // Only checks for non-empty text; whitespace-only values pass here and are rejected by
            // the branches below.
            return !string.IsNullOrEmpty(SourcePC) && !string.IsNullOrEmpty(TargetPC);
        }
        private void OnMachineMappingChangedCommand()
        {
            if (string.IsNullOrWhiteSpace(SourcePC))
            {
                // The message is not awaited; the method returns at once and the popup stays open.
                WPFMessageBox.ShowDialogAsync(container, eventAggregator,
                    Properties.Resources.FPCEnterSource, Properties.Resources.ERROR, PopupEvents.MBType.OK).ConfigureAwait(false);
            }
            else if (string.IsNullOrWhiteSpace(TargetPC))
            {
                WPFMessageBox.ShowDialogAsync(container, eventAggregator,
                    Properties.Resources.FPCEnterTarget, Properties.Resources.ERROR, PopupEvents.MBType.OK).ConfigureAwait(false);
            }
            else
            {
                // The original pair and its position are saved, then the pair is removed before
                // the duplicate check so that it cannot collide with itself. For example, editing
                // PC1→PC2 into PC1→PC3 removes the old pair, finds no PC1, and appends the new
                // pair at the end of the list.
                var originalPair = SelectedMachinePair;
                int originalIndex = originalPair != null ? MachineMappings.IndexOf(originalPair) : -1;
                if (SelectedMachinePair != null)
                    MachineMappings.Remove(SelectedMachinePair);
                SelectedMachinePair = new MachinePair();
                SelectedMachinePair.Source = string.Copy(SourcePC);
                SelectedMachinePair.Target = string.Copy(TargetPC);
                // The duplicate check looks only at the source, ignoring case, so "pc1" collides
                // with an existing "PC1" whatever the targets are.
                if (!Contains(MachineMappings, SelectedMachinePair.Source))
                    MachineMappings.Add(SelectedMachinePair);
                else
                {
                    // On a duplicate, an edited pair is put back in its place and the popup
                    // stays open.
                    if (originalIndex >= 0)
                        MachineMappings.Insert(originalIndex, originalPair);
                    SelectedMachinePair = originalPair;
                    WPFMessageBox.ShowDialogAsync(container, eventAggregator,
                        Properties.Resources.FPCAlreadyExists, Properties.Resources.ERROR, PopupEvents.MBType.OK).ConfigureAwait(false);
                    return;
                }
                // On success the list is re-read and the popup closes, leaving the new pair
                // selected.
                RefreshPage(false);
                IsMachinePopupOpen = false;
            }
        }

        public DelegateCommand OnMachineMappingCancelled { get; private set; }
        private bool CanOnMachineMappingCancelledCommand()
        {
            return true;
        }
        /// <summary>
        /// Cancelling discards nothing from the list; SourcePC and TargetPC keep their values.
        /// </summary>
        private void OnMachineMappingCancelledCommand()
        {
            IsMachinePopupOpen = false;
            SelectedMachinePair = null;
        }

        public DelegateCommand OnImport { get; private set; }
        private bool CanOnImportCommand()
        {
            return true;
        }
        /// <summary>
        /// Each line is split on commas, and the first two fields become source and target after
        /// removing quote characters and trimming. For example, the line "PC1", 'PC2' gives
        /// PC1→PC2. Lines with fewer than two fields are skipped, and so are rows whose source
        /// already exists, including rows earlier in the same file.
        /// </summary>
        private async void OnImportCommand()
        {
            OpenFileDialog d = new OpenFileDialog();
            string folder = "";
            string file = "";
            if (!string.IsNullOrEmpty(ImportFile))
            {
                folder = Path.GetDirectoryName(ImportFile);
                file = Path.GetFileName(ImportFile);
            }
            d.InitialDirectory = folder;
            d.FileName = file;
            d.Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*";
            // A name that does not exist is accepted here; ReadAllLines then throws, and the catch
            // below reports it.
            d.CheckFileExists = false;
            var r = d.ShowDialog();
            if (r == true)
            {
                // The path is remembered before reading, so it seeds the next dialog even when the
                // read fails.
                ImportFile = d.FileName;
                try
                {
                    var lines = File.ReadAllLines(ImportFile);
                    foreach (var line in lines)
                    {
                        var data = line.Split(',');
                        if (data.Length >= 2)
                        {
                            // Each parsed row becomes the selection in turn, so the last parsed
                            // row ends up selected.
                            SelectedMachinePair = new MachinePair();
                            SelectedMachinePair.Source = data[0].Replace("\"", "").Replace("'", "").Trim();
                            SelectedMachinePair.Target = data[1].Replace("\"", "").Replace("'", "").Trim();
                            if (!Contains(MachineMappings, SelectedMachinePair.Source))
                                MachineMappings.Add(SelectedMachinePair);
                        }
                    }
                    // Refreshes once after all lines; an exception partway through leaves the rows
                    // added so far in the collection without this refresh.
                    RefreshPage(false);
                }
                catch (Exception e)
                {
                    await WPFMessageBox.ShowDialogAsync(container, eventAggregator,
                        e.Message, Properties.Resources.ERROR, PopupEvents.MBType.OK);
                }
            }
        }

        public DelegateCommand OnRemoveTarget { get; private set; }
        private bool CanOnRemoveTargetCommand()
        {
            return !string.IsNullOrEmpty(TargetMachineName);
        }
        private void OnRemoveTargetCommand()
        {
            // Going through the setter re-runs CheckAutoNavigation and disables this command
            // again.
            TargetMachineName = "";
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Linear scan over Source using an ordinal, case-insensitive comparison; an empty list
        /// gives false.
        /// </summary>
        private static bool Contains(ObservableCollection<MachinePair> list, string value)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (string.Equals(list[i].Source, value, StringComparison.OrdinalIgnoreCase))
                {
                    //Match found
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same matching rule as Contains but returns the first matching pair, or null
        /// when there is none.
        /// </summary>
        private static MachinePair Find(ObservableCollection<MachinePair> list, string value)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (string.Equals(list[i].Source, value, StringComparison.OrdinalIgnoreCase))
                {
                    //Match found
                    return list[i];
                }
            }

            //not found            
            return null;
        }
        #endregion
    }
}
