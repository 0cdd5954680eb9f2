/*
 * Binds seven boolean switches to the Settings section of the engine policy. Each setter passes
 * SetPolicyProperty a key equal to its own property name, which is also the Settings member that
 * RefreshPage reads, so a rename must keep the two in step. RefreshPage loads all seven from
 * UnchangedPolicy when setDefault is true, otherwise from the current policy, and SetTabImage
 * derives IsModified from the section.
 */
using PCmover.Infrastructure;
using Prism.Events;
using Unity;

namespace PolicyEditorModule.ViewModels.EnginePolicy
{
    public class SettingsTabViewModel : TabViewModelBase
    {
        #region Data members
        #region Private data members
        /// <summary>
        /// Backing fields for the seven switches, written only through SetPolicyProperty in the
        /// setters below.
        /// </summary>
        bool _AuditDisk;
        bool _CompressOthers;
        bool _CompressVan;
        bool _ForceAccess;
        bool _ParallelThreads;
        bool _RelocateItunes;
        bool _RenameMAPI;
        #endregion
        #region Public properties
        public SettingsTabViewModel(IUnityContainer container, IEventAggregator eventAggregator )
            : base( container, eventAggregator )
        {
            Title = global::PolicyEditorModule.Properties.Resources.SettingsTitle;
            HelpHtml = global::PolicyEditorModule.Properties.Resources.EngSetHelp;
            HelpURL = global::PolicyEditorModule.Properties.Resources.EngSetHelpURL;
            HelpBottom = global::PolicyEditorModule.Properties.Resources.EngSetHelpBottom;
        }

        public bool AuditDisk
        {
            get { return _AuditDisk; }
            set { SetPolicyProperty( "AuditDisk", policy.enginePolicy.Settings, ref _AuditDisk, value ); }
        }

        public bool CompressOthers
        {
            get { return _CompressOthers; }
            set { SetPolicyProperty( "CompressOthers", policy.enginePolicy.Settings, ref _CompressOthers, value ); }
        }

        public bool CompressVan
        {
            get { return _CompressVan; }
            set { SetPolicyProperty( "CompressVan", policy.enginePolicy.Settings, ref _CompressVan, value ); }
        }

        public bool ForceAccess
        {
            get { return _ForceAccess; }
            set { SetPolicyProperty( "ForceAccess", policy.enginePolicy.Settings, ref _ForceAccess, value ); }
        }

        public bool ParallelThreads
        {
            get { return _ParallelThreads; }
            set { SetPolicyProperty( "ParallelThreads", policy.enginePolicy.Settings, ref _ParallelThreads, value ); }
        }

        public bool RelocateItunes
        {
            get { return _RelocateItunes; }
            set { SetPolicyProperty( "RelocateItunes", policy.enginePolicy.Settings, ref _RelocateItunes, value ); }
        }

        public bool RenameMAPI
        {
            get { return _RenameMAPI; }
            set { SetPolicyProperty( "RenameMAPI", policy.enginePolicy.Settings, ref _RenameMAPI, value ); }
        }
        #endregion
        #endregion
        #region Supporting methods
        public override void RefreshPage(bool setDefault)
        {
            // UnchangedPolicy is used directly here, without a clone; each assignment runs through
            // its setter and so reaches SetPolicyProperty.
            DefaultPolicy refresh = (setDefault) ? UnchangedPolicy : policy;
            // enginePolicy and Settings are dereferenced without null checks, so both must be
            // present.
            AuditDisk = refresh.enginePolicy.Settings.AuditDisk;
            CompressOthers = refresh.enginePolicy.Settings.CompressOthers;
            CompressVan = refresh.enginePolicy.Settings.CompressVan;
            ForceAccess = refresh.enginePolicy.Settings.ForceAccess;
            ParallelThreads = refresh.enginePolicy.Settings.ParallelThreads;
            RelocateItunes = refresh.enginePolicy.Settings.RelocateItunes;
            RenameMAPI = refresh.enginePolicy.Settings.RenameMAPI;
        }
        protected override void SetTabImage()
        {
            // Compares the whole Settings section.
            IsModified = Changed(UnchangedPolicy.enginePolicy.Settings, policy.enginePolicy.Settings);
        }
        #endregion
    }
}
