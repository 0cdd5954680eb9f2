/*
 * Edits a policy's top-level general settings and several page-visibility switches. RefreshPage
 * copies values from either the working or the unchanged policy into the properties, and each
 * setter writes back to the working policy. Some setters go through SetPolicyProperty with a
 * policy property name; others write the policy directly, storing the inverse of a "suppress" flag
 * as a page's IsPageDisplayed. SetTabImage sets IsModified by comparing a fixed list of fields
 * between the working and the unchanged policy. Changing the policy type publishes
 * PolicyTypeChanged with a DefaultPolicy built from the new type.
 */
using Prism.Events;
using Unity;
using PCmover.Infrastructure;
using static PCmover.Infrastructure.DefaultPolicy;
using PolicyEditorModule.Properties;
using System.Collections.Generic;
using TransferManager.Infrastructure.UiEvents;

namespace PolicyEditorModule.ViewModels
{
    public class GeneralViewModel : TabViewModelBase
    {
        /// <summary>
        /// Builds a fresh enum-to-caption dictionary on each read, for binding a selection list.
        /// </summary>
        public Dictionary<Tristate, string> ModeSelectionsEnumsWithCaptions
        {
            get
            {
                return new Dictionary<Tristate, string>{
                    { Tristate.Normal, Resources.GenModeNormal},
                    { Tristate.New , Resources.GenModeNew},
                    { Tristate.NewAndContinue, Resources.GenModeContinue}};
            }
        }
        /// <summary>
        /// Has no backing field: it reads IsComplete straight from the policy and falls back to
        /// Normal when no policy is loaded.
        /// </summary>
        public Tristate GenModeSelection
        {
            get
            {
                if (policy != null)
                    return policy.IsComplete;
                return Tristate.Normal;
            }
            set
            {
                // this controls the "IsComplete" flag
                policy.IsComplete = value;
                RaisePropertyChanged(nameof(GenModeSelection));
                SetTabImage();
            }
        }

        private bool _DoRecord;
        public bool DoRecord
        {
            get { return _DoRecord; }
            set { SetPolicyProperty(nameof(DoRecord), policy, ref _DoRecord, value); }
        }

        private bool _DoSimMode;
        public bool DoSimMode
        {
            get { return _DoSimMode; }
            // Stored under the policy name "GnSimMode".
            set { SetPolicyProperty("GnSimMode", policy, ref _DoSimMode, value, nameof(DoSimMode)); }
        }

        public Dictionary<DefaultPolicy.DefaultType, string> DefaultTypeEnumsWithCaptions
        {
            get
            {
                return new Dictionary<DefaultPolicy.DefaultType, string>{
                            { DefaultPolicy.DefaultType.Normal, Resources.GenPolicyNormal },
                            { DefaultPolicy.DefaultType.Azure, Resources.GenPolicyAzure },
                            { DefaultPolicy.DefaultType.Profile, Resources.GenPolicyProfile },
                            { DefaultPolicy.DefaultType.Custom, Resources.GenPolicyCustom },
                            { DefaultPolicy.DefaultType.Enterprise, Resources.GenPolicyEnterprise },
                            { DefaultPolicy.DefaultType.Business, Resources.GenPolicyBusiness}
                 };
            }
        }

        private DefaultPolicy.DefaultType _DefaultTypeSelection;
        public DefaultPolicy.DefaultType DefaultTypeSelection
        {
            get { return _DefaultTypeSelection; }
            set 
            { 
                // The guard means a refresh that assigns the current type neither stores it nor
                // publishes the event again.
                if (_DefaultTypeSelection != value) 
                {
                    SetPolicyProperty(nameof(DefaultPolicy.PolicyType), policy, ref _DefaultTypeSelection, value, nameof(DefaultTypeSelection));
                    // The published object is built from policy.PolicyType as read after the store
                    // above.
                    this.eventAggregator.GetEvent<PolicyTypeChanged>().Publish(new DefaultPolicy(policy.PolicyType));
                }
            }
        }

        private bool _DoMinUI;
        public bool DoMinUI
        {
            get { return _DoMinUI; }
            set { SetPolicyProperty("MinUI", policy, ref _DoMinUI, value, nameof(DoMinUI)); }
        }

        private bool _HideUI;
        public bool HideUI
        {
            get { return _HideUI; }
            set { SetPolicyProperty(nameof(HideUI), policy, ref _HideUI, value); }
        }

        private bool _SuppressMessageBoxes;
        public bool SuppressMessageBoxes
        {
            get { return _SuppressMessageBoxes; }
            set { SetPolicyProperty(nameof(SuppressMessageBoxes), policy, ref _SuppressMessageBoxes, value); }
        }

        private bool _StartOnAdvancedOptionsPage;
        public bool StartOnAdvancedOptionsPage
        {
            get { return _StartOnAdvancedOptionsPage; }
            set { SetPolicyProperty(nameof(StartOnAdvancedOptionsPage), policy, ref _StartOnAdvancedOptionsPage, value); }
        }

        private bool _ShowUserGuideButton;
        public bool ShowUserGuideButton
        {
            get { return _ShowUserGuideButton; }
            set { SetPolicyProperty(nameof(ShowUserGuideButton), policy, ref _ShowUserGuideButton, value); }
        }

        /// <summary>
        /// Exposed as bool? for a three-state control, and null when no policy is loaded; the
        /// setter converts back, writes the policy directly, then recomputes the tab state before
        /// notifying.
        /// </summary>
        public bool? ShowReportsButton
        {
            get 
            {
                if (policy != null)
                    return ConvertTristateToThreeState(policy.ShowReportsButton);
                return null;
            }
            set 
            {
                policy.ShowReportsButton = ConvertThreeStateToTristate(value);
                SetTabImage();
                RaisePropertyChanged(nameof(ShowReportsButton));
            }
        }

        private bool _SuppressFileBasedProgress;
        public bool SuppressFileBasedProgress
        {
            get { return _SuppressFileBasedProgress; }
            // The stored flag is the inverse: suppressing sets the page's IsPageDisplayed to
            // false, and SetTabImage runs on every assignment.
            set { SetProperty(ref _SuppressFileBasedProgress, value); policy.filesBasedTransferProgressPagePolicy.IsPageDisplayed = !value; SetTabImage(); }
        }

        private bool _SuppressTransferProgressPage;
        public bool SuppressTransferProgressPage
        {
            get { return _SuppressTransferProgressPage; }
            set { SetProperty(ref _SuppressTransferProgressPage, value); policy.transferEverythingProgressPagePolicy.IsPageDisplayed = !value; SetTabImage(); }
        }

        private bool _SuppressDownloadManager;
        public bool SuppressDownloadManager
        {
            get { return _SuppressDownloadManager; }
            set { SetProperty(ref _SuppressDownloadManager, value); policy.downloadManagerPagePolicy.IsPageDisplayed = !value; SetTabImage(); }
        }

        private bool _SuppressSerialNumber;
        public bool SuppressSerialNumber
        {
            get { return _SuppressSerialNumber; }
            set { SetProperty(ref _SuppressSerialNumber, value); policy.ShowSerialNumberInfo = !value; SetTabImage(); }
        }

        private bool _SuppressTransferEverythingPage;
        public bool SuppressTransferEverythingPage
        {
            get { return _SuppressTransferEverythingPage; }
            set { SetProperty(ref _SuppressTransferEverythingPage, value); policy.transferEverythingPagePolicy.IsPageDisplayed = !value; SetTabImage(); }
        }

        private bool _SuppressFileBasedUnloadPopups;
        public bool SuppressFileBasedUnloadPopups
        {
            get { return _SuppressFileBasedUnloadPopups; }
            // Not inverted: stored under "SuppressUnloadDialogs" on the file-based progress page
            // policy.
            set { SetPolicyProperty("SuppressUnloadDialogs", policy.filesBasedTransferProgressPagePolicy, ref _SuppressFileBasedUnloadPopups, value, nameof(SuppressFileBasedUnloadPopups)); }
        }

        public GeneralViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            Title = Resources.GenTitle;
            BoxUri = "/PolicyEditorModule;component/Assets/BoxLarge.png";
            HelpHtml = Resources.UiGenHelpTop;
            HelpURL = Resources.UiGenHelpURL;
            HelpBottom = Resources.UiGenHelpBottom;
        }

        public override void RefreshPage(bool setDefault)
        {
            // True reloads every value from the unchanged policy; false re-reads the working
            // policy.
            DefaultPolicy P = setDefault ? UnchangedPolicy : policy; //(Instead of looking at many policies)
            GenModeSelection = P.IsComplete;
            DoRecord = P.DoRecord;
            DoSimMode = P.GnSimMode;
            DoMinUI = P.MinUI;
            HideUI = P.HideUI;
            StartOnAdvancedOptionsPage = P.StartOnAdvancedOptionsPage;
            ShowUserGuideButton = P.ShowUserGuideButton;
            // Converted to bool? here and converted back by the setter, which writes it to the
            // working policy.
            ShowReportsButton = ConvertTristateToThreeState(P.ShowReportsButton);
            // Assigns through the guarded setter, so the type-changed event is published only when
            // the loaded type differs from the current selection.
            DefaultTypeSelection = P.PolicyType;
            SuppressMessageBoxes = P.SuppressMessageBoxes;
            // Each page flag is negated on load to match the inverted "suppress" setters, for
            // example IsPageDisplayed true loads as false.
            SuppressFileBasedProgress = !P.filesBasedTransferProgressPagePolicy.IsPageDisplayed;
            SuppressTransferProgressPage = !P.transferEverythingProgressPagePolicy.IsPageDisplayed;
            SuppressDownloadManager = !P.downloadManagerPagePolicy.IsPageDisplayed;
            SuppressSerialNumber = !P.ShowSerialNumberInfo;
            SuppressTransferEverythingPage = !P.transferEverythingPagePolicy.IsPageDisplayed;
            SuppressFileBasedUnloadPopups = P.filesBasedTransferProgressPagePolicy.SuppressUnloadDialogs;
            RaisePropertyChanged(nameof(RefreshPage)); //(This will force UI settings controls to refresh)
            SetTabImage();
        }

        protected override void SetTabImage()
        {
            IsModified = Changed(UnchangedPolicy);
        }

        /// <summary>
        /// Compares, field by field, the settings this tab edits and returns true at the first
        /// difference. For example, toggling only SuppressSerialNumber flips ShowSerialNumberInfo,
        /// so the check on that field returns true. Both policies and their page sub-policies must
        /// be non-null.
        /// </summary>
        private bool Changed(DefaultPolicy unchangedPolicy)
        {
            if (policy.IsComplete != unchangedPolicy.IsComplete) return true;
            if (policy.DoRecord != unchangedPolicy.DoRecord) return true;
            if (policy.GnSimMode != unchangedPolicy.GnSimMode) return true;
            if (policy.MinUI != unchangedPolicy.MinUI) return true;
            if (policy.HideUI != unchangedPolicy.HideUI) return true;
            if (policy.StartOnAdvancedOptionsPage != unchangedPolicy.StartOnAdvancedOptionsPage) return true;
            if (policy.ShowUserGuideButton != unchangedPolicy.ShowUserGuideButton) return true;
            if (policy.ShowReportsButton != unchangedPolicy.ShowReportsButton) return true;
            if (policy.PolicyType != unchangedPolicy.PolicyType) return true;
            if (policy.SuppressMessageBoxes != unchangedPolicy.SuppressMessageBoxes) return true;
            if (policy.filesBasedTransferProgressPagePolicy.IsPageDisplayed != unchangedPolicy.filesBasedTransferProgressPagePolicy.IsPageDisplayed) return true;
            if (policy.transferEverythingProgressPagePolicy.IsPageDisplayed != unchangedPolicy.transferEverythingProgressPagePolicy.IsPageDisplayed) return true;
            if (policy.downloadManagerPagePolicy.IsPageDisplayed != unchangedPolicy.downloadManagerPagePolicy.IsPageDisplayed) return true;
            if (policy.ShowSerialNumberInfo != unchangedPolicy.ShowSerialNumberInfo) return true;
            if (policy.transferEverythingPagePolicy.IsPageDisplayed != unchangedPolicy.transferEverythingPagePolicy.IsPageDisplayed) return true;
            if (policy.filesBasedTransferProgressPagePolicy.SuppressUnloadDialogs != unchangedPolicy.filesBasedTransferProgressPagePolicy.SuppressUnloadDialogs) return true;
            return false;
        }
    }
}
