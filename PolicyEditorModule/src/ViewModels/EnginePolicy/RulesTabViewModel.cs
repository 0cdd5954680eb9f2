/*
 * Drives the rules tab, which edits the list of ruleset file names in the MigMod section of the
 * engine policy. One popup serves both add and edit: OnAdd sets SelectedIndex to -1, while OnEdit
 * keeps the selected index and snapshots the selected name. OnSave makes the name end in ".pcr"
 * and then either replaces the entry at SelectedIndex or appends it; OnCancel restores the
 * snapshot only in the edit case. Browse fills SelectedRuleset from a file dialog without touching
 * the list.
 */
using PCmover.Infrastructure;
using static PCmover.Infrastructure.EnginePolicy;
using Elretra.Tools.Popups;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Unity;
using System.Linq;
using System.Windows.Forms;

namespace PolicyEditorModule.ViewModels.EnginePolicy
{
    public class RulesTabViewModel : TabViewModelBase
    {
        #region Data members
        #region Private data members
        /// <summary>
        /// Name held before an edit; OnCancel writes it back at SelectedIndex.
        /// </summary>
        string _OriginalRuleset;
        ObservableCollection<string> _Rulesets;
        string _SelectedRuleset;
        bool _IsAddPopupOpen;
        /// <summary>
        /// -1 means no row is being edited, so OnSave appends instead of replacing.
        /// </summary>
        int _SelectedIndex;
        #endregion
        #region Public properties
        public RulesTabViewModel(IUnityContainer container, IEventAggregator eventAggregator )
            : base( container, eventAggregator )
        {
            Title = global::PolicyEditorModule.Properties.Resources.RulesTitle;
            HelpHtml = global::PolicyEditorModule.Properties.Resources.EngRulesHelp;
            HelpURL = global::PolicyEditorModule.Properties.Resources.EngRulesHelpURL;
            HelpBottom = global::PolicyEditorModule.Properties.Resources.EngRulesHelpBottom;

            OnAdd = new DelegateCommand( OnAddCommand, CanOnAddCommand );
            OnEdit = new DelegateCommand( OnEditCommand, CanOnEditCommand );
            OnRemove = new DelegateCommand( OnRemoveCommand, CanOnRemoveCommand );
            OnSave = new DelegateCommand( OnSaveCommand, CanOnSaveCommand );
            OnCancel = new DelegateCommand( OnCancelCommand, CanOnCancelCommand );
            OnBrowse = new DelegateCommand( OnBrowseCommand, CanOnBrowseCommand );
        }

        public ObservableCollection<string> Rulesets
        {
            get { return _Rulesets; }
            set { SetPolicyProperty( "Rulesets", policy.enginePolicy.MigMod, ref _Rulesets, value ); }
        }

        public string SelectedRuleset
        {
            get { return _SelectedRuleset; }
            set
            {
                SetProperty( ref _SelectedRuleset, value );
                OnRemove.RaiseCanExecuteChanged();
            }
        }

        public bool IsAddPopupOpen
        {
            get { return _IsAddPopupOpen; }
            set { SetProperty( ref _IsAddPopupOpen, value ); }
        }

        public int SelectedIndex
        {
            get { return _SelectedIndex; }
            set
            {
                SetProperty( ref _SelectedIndex, value );
                OnEdit.RaiseCanExecuteChanged();
            }
        }
        #endregion
        #endregion
        #region Command methods
        #region OnSave
        public DelegateCommand OnSave { get; }
        bool CanOnSaveCommand()
        {
            return true;
        }
        void OnSaveCommand()
        {
            // A blank name does nothing and leaves the popup open.
            if (string.IsNullOrWhiteSpace(SelectedRuleset)) return;
            // Example: "custom" becomes "custom.pcr"; the check is case-sensitive, so "custom.PCR"
            // becomes "custom.PCR.pcr".
            if (!SelectedRuleset.EndsWith(".pcr")) SelectedRuleset += ".pcr";
            if (SelectedIndex > -1)
            {
                Rulesets[SelectedIndex] = SelectedRuleset;
            }
            else
            {
                // Adding skips a name that is already in the list, compared exactly.
                if (!Rulesets.Contains(SelectedRuleset)) Rulesets.Add(SelectedRuleset);
            }
            SetTabImage();
            IsAddPopupOpen = false;
        }
        #endregion
        #region OnCancel
        public DelegateCommand OnCancel { get; }
        bool CanOnCancelCommand()
        {
            return true;
        }
        void OnCancelCommand()
        {
            // Only the edit case has something to undo; an add puts nothing in the list until
            // OnSave.
            if (SelectedIndex > -1)
            {
                Rulesets[SelectedIndex] = _OriginalRuleset;
                // Resetting to -1 disables Edit through the SelectedIndex setter.
                SelectedIndex = -1;
            }
            IsAddPopupOpen = false;
        }
        #endregion
        #region OnRemove
        public DelegateCommand OnRemove { get; }
        bool CanOnRemoveCommand()
        {
            // Removal needs a non-empty name, and Remove drops only the first matching entry.
            return !string.IsNullOrEmpty(SelectedRuleset);
        }
        void OnRemoveCommand()
        {
            Rulesets.Remove(SelectedRuleset);
            SetTabImage();
        }
        #endregion
        #region OnEdit
        public DelegateCommand OnEdit { get; }
        bool CanOnEditCommand()
        {
            return SelectedIndex > -1;
        }
        void OnEditCommand()
        {
            _OriginalRuleset = SelectedRuleset;
            IsAddPopupOpen = true;
        }
        #endregion
        #region OnAdd
        public DelegateCommand OnAdd { get; }
        bool CanOnAddCommand()
        {
            return true;
        }
        void OnAddCommand()
        {
            // Set to -1 first so the next OnSave takes the append path; the empty name also
            // disables Remove.
            SelectedIndex = -1;
            SelectedRuleset = string.Empty;
            IsAddPopupOpen = true;
        }
        #endregion
        #region OnBrowse
        public DelegateCommand OnBrowse { get; }
        bool CanOnBrowseCommand()
        {
            return true;
        }
        void OnBrowseCommand()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            // The dialog adds no extension; OnSave appends ".pcr" when the chosen name lacks it.
            ofd.AddExtension = false;
            ofd.Filter = global::PolicyEditorModule.Properties.Resources.RuleFilter + " (*.pcr)|*.pcr";
            DialogResult result = ofd.ShowDialog();
            if (result == DialogResult.OK)
            {
                // The full path becomes the pending name and reaches the list only through OnSave.
                SelectedRuleset = ofd.FileName;
            }
        }
        #endregion
        #endregion
        #region Supporting methods
        public override void RefreshPage(bool setDefault)
        {
            DefaultPolicy refresh = (setDefault) ? UnchangedPolicy : policy;
            // Defaults are read from UnchangedPolicy itself, not from a clone, and the list is
            // copied into a new collection. If refresh or enginePolicy is null the argument is
            // null, and the constructor throws ArgumentNullException.
            Rulesets = new ObservableCollection<string>(refresh?.enginePolicy?.MigMod.Rulesets);
        }
        protected override void SetTabImage()
        {
            IsModified = Changed(UnchangedPolicy.enginePolicy.MigMod, policy.enginePolicy.MigMod);
        }
        #endregion
    }
}
