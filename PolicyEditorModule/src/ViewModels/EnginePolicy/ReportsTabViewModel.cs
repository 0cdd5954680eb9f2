/*
 * Drives the reports tab, which edits the Reports section of the engine policy: the Format,
 * Encoding and Dir values plus two editable lists, summary reports and detail reports. Each list
 * has its own popup. Add puts a blank report into the list at once, while Edit first snapshots the
 * selected report. Save checks the selected report and closes the popup, and Cancel either removes
 * the new report or puts the snapshot back in its slot. The popup flags and the selections decide
 * every command's CanExecute, and SetTabImage recomputes IsModified after saves and removals.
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
using System.IO;
using System.Windows.Forms;

namespace PolicyEditorModule.ViewModels.EnginePolicy
{
    public class ReportsTabViewModel : TabViewModelBase
    {
        #region Data members
        #region Private data members
        /// <summary>
        /// Snapshot of a detail report taken by OnEditDetailReportCommand; null means the popup was
        /// opened by Add, so Cancel removes the report instead of restoring it.
        /// </summary>
        DetailReport _OriginalDetailReport;
        /// <summary>
        /// Same role as _OriginalDetailReport, for the summary list.
        /// </summary>
        SummaryReport _OriginalSummaryReport;
        ObservableCollection<SummaryReport> _SummaryReports;
        SummaryReport _SelectedSummaryReport;
        ObservableCollection<DetailReport> _DetailReports;
        DetailReport _SelectedDetailReport;
        /// <summary>
        /// Mirror of the selected detail report's Type, kept apart so its setter can recompute the
        /// visibility flags.
        /// </summary>
        string _DetailReportType;
        string _Format;
        string _Encoding;
        string _Dir;
        bool _IsDetailPopupOpen;
        bool _IsSummaryPopupOpen;
        /// <summary>
        /// These visibility flags are derived from DetailReportType and change only through its
        /// setter.
        /// </summary>
        bool _IsTransferredVisible;
        bool _IsMaskVisible;
        bool _IsItemsComboVisible;
        bool _IsShowComponentsVisible;
        #endregion
        #region Public properties

        public ReportsTabViewModel(IUnityContainer container, IEventAggregator eventAggregator )
            : base( container, eventAggregator )
        {
            Title = global::PolicyEditorModule.Properties.Resources.ReportsTitle;
            HelpHtml = global::PolicyEditorModule.Properties.Resources.EngRepHelp;
            HelpURL = global::PolicyEditorModule.Properties.Resources.EngRepHelpURL;
            HelpBottom = global::PolicyEditorModule.Properties.Resources.EngRepHelpBottom;

            OnAddReport = new DelegateCommand<string>( OnAddReportCommand, CanOnAddReportCommand );
            OnEditDetailReport = new DelegateCommand<DetailReport>( OnEditDetailReportCommand, CanOnEditDetailReportCommand );
            OnEditSummaryReport = new DelegateCommand<SummaryReport>( OnEditSummaryReportCommand, CanOnEditSummaryReportCommand );
            OnRemoveDetailReport = new DelegateCommand<DetailReport>( OnRemoveDetailReportCommand, CanOnRemoveDetailReportCommand );
            OnRemoveSummaryReport = new DelegateCommand<SummaryReport>( OnRemoveSummaryReportCommand, CanOnRemoveSummaryReportCommand );
            OnSaveDetailReport = new DelegateCommand<DetailReport>( OnSaveDetailReportCommand, CanOnSaveDetailReportCommand );
            OnSaveSummaryReport = new DelegateCommand<SummaryReport>( OnSaveSummaryReportCommand, CanOnSaveSummaryReportCommand );
            OnCancelReport = new DelegateCommand<object>( OnCancelReportCommand, CanOnCancelReportCommand );
            OnBrowse = new DelegateCommand( OnBrowseCommand, CanOnBrowseCommand );
        }

        public ObservableCollection<SummaryReport> SummaryReports
        {
            get { return _SummaryReports; }
            // Goes through SetPolicyProperty with the key "Summary" and the Reports section,
            // unlike the selections and popup flags below, which use plain SetProperty.
            set { SetPolicyProperty( "Summary", policy.enginePolicy.Reports, ref _SummaryReports, value ); }
        }

        public SummaryReport SelectedSummaryReport
        {
            get { return _SelectedSummaryReport; }
            set
            {
                SetProperty( ref _SelectedSummaryReport, value );
                // Add, Edit and Remove all read the selection in their CanExecute, so their
                // buttons are re-queried after every change.
                OnAddReport.RaiseCanExecuteChanged();
                OnEditSummaryReport.RaiseCanExecuteChanged();
                OnRemoveSummaryReport.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<DetailReport> DetailReports
        {
            get { return _DetailReports; }
            set { SetPolicyProperty( "Detail", policy.enginePolicy.Reports, ref _DetailReports, value ); }
        }

        public DetailReport SelectedDetailReport
        {
            get { return _SelectedDetailReport; }
            set
            {
                SetProperty( ref _SelectedDetailReport, value );
                OnAddReport.RaiseCanExecuteChanged();
                OnEditDetailReport.RaiseCanExecuteChanged();
                OnRemoveDetailReport.RaiseCanExecuteChanged();
                // Copies the new report's Type into DetailReportType so the visibility flags
                // follow the selection; a null selection or a null Type gives null, which turns
                // every flag off.
                DetailReportType = value?.Type;
            }
        }

        public string DetailReportType
        {
            get { return _DetailReportType; }
            set
            {
                SetProperty( ref _DetailReportType, value );
                // Writes the chosen type back into the selected report, so the report object
                // itself carries the edit that Save checks and Cancel may undo.
                if (SelectedDetailReport != null) SelectedDetailReport.Type = value;
                // Example: "DiskItems" shows the mask and items combo but hides Transferred and
                // ShowComponents, "ApplicationDiskItems" shows all four, and "Summary" shows only
                // ShowComponents.
                IsTransferredVisible = (value == "ApplicationDiskItems");
                IsMaskVisible = (value == "DiskItems" ||
                    value == "RegItems" ||
                    value == "DiskItemsCategory" ||
                    value == "RegItemsCategory" || value == "ApplicationDiskItems");
                IsItemsComboVisible = IsMaskVisible;
                IsShowComponentsVisible = (value == "Applications" ||
                                            value == "ApplicationDiskItems" || value == "Summary");
            }
        }

        public string Format
        {
            get { return _Format; }
            // Format, Encoding and Dir each pass their own name as the key into the Reports
            // section.
            set { SetPolicyProperty( "Format", policy.enginePolicy.Reports, ref _Format, value ); }
        }

        public string Encoding
        {
            get { return _Encoding; }
            set { SetPolicyProperty( "Encoding", policy.enginePolicy.Reports, ref _Encoding, value ); }
        }

        public string Dir
        {
            get { return _Dir; }
            set { SetPolicyProperty( "Dir", policy.enginePolicy.Reports, ref _Dir, value ); }
        }

        public bool IsDetailPopupOpen
        {
            get { return _IsDetailPopupOpen; }
            set
            {
                SetProperty( ref _IsDetailPopupOpen, value );
                // Opening or closing the detail popup changes what Add, Edit and Remove allow, so
                // they are re-queried here; IsSummaryPopupOpen does the same for the summary
                // commands.
                OnAddReport.RaiseCanExecuteChanged();
                OnEditDetailReport.RaiseCanExecuteChanged();
                OnRemoveDetailReport.RaiseCanExecuteChanged();
            }
        }

        public bool IsSummaryPopupOpen
        {
            get { return _IsSummaryPopupOpen; }
            set
            {
                SetProperty( ref _IsSummaryPopupOpen, value );
                OnAddReport.RaiseCanExecuteChanged();
                OnEditSummaryReport.RaiseCanExecuteChanged();
                OnRemoveSummaryReport.RaiseCanExecuteChanged();
            }
        }

        public bool IsTransferredVisible
        {
            get { return _IsTransferredVisible; }
            set { SetProperty( ref _IsTransferredVisible, value ); }
        }

        public bool IsMaskVisible
        {
            get { return _IsMaskVisible; }
            set { SetProperty( ref _IsMaskVisible, value ); }
        }

        public bool IsItemsComboVisible
        {
            get { return _IsItemsComboVisible; }
            set { SetProperty( ref _IsItemsComboVisible, value ); }
        }

        public bool IsShowComponentsVisible
        {
            get { return _IsShowComponentsVisible; }
            set { SetProperty( ref _IsShowComponentsVisible, value ); }
        }

        #endregion
        #endregion
        #region Command methods
        #region OnAddReport
        public DelegateCommand<string> OnAddReport { get; }
        bool CanOnAddReportCommand(string report)
        {
            // Add is blocked while either popup is open, so only one report is being edited at a
            // time.
            return !IsSummaryPopupOpen && !IsDetailPopupOpen;
        }
        void OnAddReportCommand(string report)
        {
            // The parameter picks the list: "Detail" adds a detail report, and any other value,
            // null included, adds a summary report.
            if (report == "Detail")
            {
                // Clearing the snapshot marks this as an add; the blank report is already in the
                // list, so a later Cancel has to remove it.
                _OriginalDetailReport = null;
                SelectedDetailReport = new DetailReport();
                DetailReports.Add(SelectedDetailReport);
                IsDetailPopupOpen = true;
            }
            else
            {
                _OriginalSummaryReport = null;
                SelectedSummaryReport = new SummaryReport();
                SummaryReports.Add(SelectedSummaryReport);
                IsSummaryPopupOpen = true;
            }
        }
        #endregion
        #region OnEditDetailReport
        public DelegateCommand<DetailReport> OnEditDetailReport { get; }
        bool CanOnEditDetailReportCommand(DetailReport report)
        {
            // Needs a selection and a closed detail popup; Remove uses the same rule.
            return SelectedDetailReport != null && !IsDetailPopupOpen;
        }
        void OnEditDetailReportCommand(DetailReport r)
        {
            // Copies the eight fields of the report passed in before the popup opens. Cancel later
            // puts this copy in the slot of SelectedDetailReport, so the passed report should be
            // the selected one.
            _OriginalDetailReport = new DetailReport()
            {
                Append = r.Append,
                Exceptions = r.Exceptions,
                Items = r.Items,
                Mask = r.Mask,
                ShowComponents = r.ShowComponents,
                Transferred = r.Transferred,
                Type = r.Type,
                Value = r.Value
            };
            IsDetailPopupOpen = true;
        }
        #endregion
        #region OnRemoveDetailReport
        public DelegateCommand<DetailReport> OnRemoveDetailReport { get; }
        bool CanOnRemoveDetailReportCommand(DetailReport report)
        {
            return SelectedDetailReport != null && !IsDetailPopupOpen;
        }
        void OnRemoveDetailReportCommand(DetailReport report)
        {
            // Removes SelectedDetailReport rather than the command parameter, then closes the
            // popup and recomputes IsModified.
            DetailReports.Remove(SelectedDetailReport);
            IsDetailPopupOpen = false;
            SetTabImage();
        }
        #endregion
        #region OnSaveDetailReport
        public DelegateCommand<DetailReport> OnSaveDetailReport { get; }
        bool CanOnSaveDetailReportCommand(DetailReport report)
        {
            return true;
        }
        void OnSaveDetailReportCommand(DetailReport report)
        {
            // Checks SelectedDetailReport, not the parameter: a null Value is reported first, then
            // a null Type. The message box is started without being awaited, and the method
            // returns with the popup still open so the entry can be corrected.
            if (SelectedDetailReport.Value == null)
            {
                WPFMessageBox.ShowDialogAsync(container, eventAggregator, global::PolicyEditorModule.Properties.Resources.RepEnterFilename,
                                                            global::PolicyEditorModule.Properties.Resources.ERROR, PopupEvents.MBType.OK).ConfigureAwait(false); ;
                return;
            }
            if (SelectedDetailReport.Type == null)
            {
                WPFMessageBox.ShowDialogAsync(container, eventAggregator, global::PolicyEditorModule.Properties.Resources.RepEnterDetailType,
                                                global::PolicyEditorModule.Properties.Resources.ERROR, PopupEvents.MBType.OK).ConfigureAwait(false); ;
                return;
            }
            // Both fields are set, so the popup closes and IsModified is recomputed; the report
            // already lives in DetailReports, so nothing is copied.
            IsDetailPopupOpen = false;
            SetTabImage();
        }
        #endregion
        #region OnEditSummaryReport
        public DelegateCommand<SummaryReport> OnEditSummaryReport { get; }
        bool CanOnEditSummaryReportCommand(SummaryReport report)
        {
            return SelectedSummaryReport != null && !IsSummaryPopupOpen;
        }
        void OnEditSummaryReportCommand(SummaryReport r)
        {
            // Snapshot of the four summary fields, restored by Cancel.
            _OriginalSummaryReport = new SummaryReport()
            {
                Append = r.Append,
                Exceptions = r.Exceptions,
                Format = r.Format,
                Value = r.Value
            };
            IsSummaryPopupOpen = true;
        }
        #endregion
        #region OnRemoveSummaryReport
        public DelegateCommand<SummaryReport> OnRemoveSummaryReport { get; }
        bool CanOnRemoveSummaryReportCommand(SummaryReport report)
        {
            return SelectedSummaryReport != null && !IsSummaryPopupOpen;
        }
        void OnRemoveSummaryReportCommand(SummaryReport report)
        {
            // Like the detail removal, this acts on SelectedSummaryReport rather than on the
            // parameter.
            SummaryReports.Remove(SelectedSummaryReport);
            IsSummaryPopupOpen = false;
            SetTabImage();
        }
        #endregion
        #region OnSaveSummaryReport
        public DelegateCommand<SummaryReport> OnSaveSummaryReport { get; }
        bool CanOnSaveSummaryReportCommand(SummaryReport report)
        {
            return true;
        }
        void OnSaveSummaryReportCommand(SummaryReport report)
        {
            // Only Value is required for a summary report; when it is null the error is shown and
            // the popup stays open.
            if (SelectedSummaryReport.Value == null)
            {
                WPFMessageBox.ShowDialogAsync(container, eventAggregator, global::PolicyEditorModule.Properties.Resources.RepEnterFilename,
                                                            global::PolicyEditorModule.Properties.Resources.ERROR, PopupEvents.MBType.OK).ConfigureAwait(false); ;
                return;
            }
            IsSummaryPopupOpen = false;
            SetTabImage();
        }
        #endregion
        #region OnCancelReport
        public DelegateCommand<object> OnCancelReport { get; }
        bool CanOnCancelReportCommand(object report)
        {
            return true;
        }
        void OnCancelReportCommand(object report)
        {
            // The parameter's runtime type picks the list; anything that is not a DetailReport,
            // null included, takes the summary path.
            if (report is DetailReport)
            {
                // No snapshot means the report came from Add, so it is dropped from the list.
                if (_OriginalDetailReport == null)
                {
                    DetailReports.Remove(SelectedDetailReport);
                }
                else
                {
                    // Edit case: the edited object is replaced by the snapshot at the same index.
                    // SelectedDetailReport must still be in the list, since IndexOf returns -1
                    // otherwise and the indexer throws ArgumentOutOfRangeException.
                    int index = DetailReports.IndexOf(SelectedDetailReport);
                    DetailReports[index] = _OriginalDetailReport;
                }
                IsDetailPopupOpen = false;
                return;
            }
            if (_OriginalSummaryReport == null)
            {
                SummaryReports.Remove(SelectedSummaryReport);
            }
            else
            {
                int index = SummaryReports.IndexOf(SelectedSummaryReport);
                SummaryReports[index] = _OriginalSummaryReport;
            }
            IsSummaryPopupOpen = false;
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
            try
            {
                FolderBrowserDialog fbd = new FolderBrowserDialog();
                // The dialog starts at Dir when that folder exists, otherwise at the folder of the
                // running executable.
                if (Directory.Exists(Dir)) fbd.SelectedPath = Dir;
                else fbd.SelectedPath =
                    Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                DialogResult result = fbd.ShowDialog();
                // Dir changes only on OK; any exception, from the dialog or from reading the
                // process path, is swallowed and Dir keeps its value.
                if (result == DialogResult.OK)
                {
                    Dir = fbd.SelectedPath;
                }
            }
            catch (Exception)
            { }
        }
        #endregion
        #endregion
        #region Supporting methods
        public override void RefreshPage(bool setDefault)
        {
            // With setDefault the values come from a clone of UnchangedPolicy, otherwise from the
            // current policy; every value is assigned through the property setters.
            DefaultPolicy refresh = (setDefault) ? UnchangedPolicy.Clone() : policy;
            // Format, Encoding and Dir become null through ?. when enginePolicy is null.
            Format = refresh.enginePolicy?.Reports.Format;
            Encoding = refresh.enginePolicy?.Reports.Encoding;
            Dir = refresh.enginePolicy?.Reports.Dir;
            SummaryReports = refresh.enginePolicy.Reports.Summary;
            // Both lists are rebuilt as new ObservableCollection instances from the section's
            // items before being assigned.
            DetailReports = new ObservableCollection<DetailReport>(refresh.enginePolicy.Reports.Detail);
            SummaryReports = new ObservableCollection<SummaryReport>(refresh.enginePolicy.Reports.Summary);
        }
        protected override void SetTabImage()
        {
            // Compares the whole Reports section of UnchangedPolicy with that of the current
            // policy.
            IsModified = Changed(UnchangedPolicy.enginePolicy.Reports, policy.enginePolicy.Reports);
        }
        #endregion
    }
}
