/*
 * Backs the engine-policy configuration tab, which holds the log, rule, application-profile and
 * redistributable directories. Each directory can be typed in or picked with a folder browser.
 * RefreshPage loads the four strings from the live or unchanged policy, and SetTabImage compares
 * the configuration sections to set IsModified. Changing the rule directory while the tab is
 * active can raise a one-time warning when any configured ruleset path is relative.
 */
using Unity;
using PCmover.Infrastructure;
using Elretra.Tools.Popups;
using Prism.Commands;
using Prism.Events;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Linq;

namespace PolicyEditorModule.ViewModels.EnginePolicy
{
    class ConfigurationTabViewModel : TabViewModelBase
    {

        /// <summary>
        /// Set once the rule-directory warning has been shown, so it appears at most once per
        /// instance of this view model.
        /// </summary>
        private bool _RulesWarningDisplayed;

        private string _LogDir;

        private string _RuleDir;

        private string _AppProfileDir;

        private string _RedistDir;

        public ConfigurationTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator) 
        {
            Title = Properties.Resources.ConfigTitle;
            HelpHtml = Properties.Resources.EngCfgHelp;
            HelpURL = Properties.Resources.EngCfgHelpURL;
            HelpBottom = Properties.Resources.EngCfgHelpBottom;

            OnBrowse = new DelegateCommand<object>(OnBrowseCommand, CanOnBrowseCommand);
        }

        public string LogDir
        {
            get { return _LogDir; }
            set { SetPolicyProperty(nameof(policy.enginePolicy.Configuration.LogDir), policy.enginePolicy.Configuration, ref _LogDir, value, "LogDir"); }
        }

        public string RuleDir
        {
            get { return _RuleDir; }
            set 
            { 
                SetPolicyProperty(nameof(policy.enginePolicy.Configuration.RuleDir), policy.enginePolicy.Configuration, ref _RuleDir, value, "RuleDir");
                // The warning needs the tab to be active and at least one entry in MigMod.Rulesets
                // that is not rooted. For example, a relative path such as rules\a.xml triggers
                // it, while C:\rules\a.xml does not. RefreshPage also goes through this setter, so
                // it can raise the warning too.
                if (_RulesWarningDisplayed == false && IsActive == true && policy.enginePolicy.MigMod.Rulesets.Any(x => !Path.IsPathRooted(x)))
                {
                    _RulesWarningDisplayed = true;
                    WPFMessageBox.ShowDialogAsync(container, eventAggregator, Properties.Resources.ConfigRuleWarning, Properties.Resources.ConfigRuleWarningTitle, PopupEvents.MBType.Normal, MessageBoxImage.Exclamation, MessageBoxResult.None).ConfigureAwait(false);
                }
            }
        }

        public string AppProfileDir
        {
            get { return _AppProfileDir; }
            set { SetPolicyProperty(nameof(policy.enginePolicy.Configuration.AppProfileDir), policy.enginePolicy.Configuration, ref _AppProfileDir, value, "AppProfileDir"); }
        }

        public string RedistDir
        {
            get { return _RedistDir; }
            set { SetPolicyProperty(nameof(policy.enginePolicy.Configuration.RedistDir), policy.enginePolicy.Configuration, ref _RedistDir, value, "RedistDir"); }
        }

        #region Commands

        public DelegateCommand<object> OnBrowse { get; }

        bool CanOnBrowseCommand(object arg)
        {
            return true;
        }
        /// <summary>
        /// Expects the TextBox bound to one of the directories as its argument. The dialog starts
        /// at that box's text if it names an existing directory, otherwise at the folder of the
        /// running executable.
        /// </summary>
        void OnBrowseCommand(object arg)
        {
            try
            {
                System.Windows.Controls.TextBox tb = (System.Windows.Controls.TextBox)arg;
                FolderBrowserDialog fbd = new FolderBrowserDialog();
                if (Directory.Exists(tb.Text)) fbd.SelectedPath = tb.Text;
                else fbd.SelectedPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName); // Path to executable
                DialogResult ydr = fbd.ShowDialog();
                if (ydr == System.Windows.Forms.DialogResult.OK)
                {
                    // The chosen path is routed by the TextBox's Name, and any name other than
                    // these four is ignored.
                    switch (tb.Name)
                    {
                        case "tbLog":
                            LogDir = fbd.SelectedPath;
                            break;
                        case "tbRule":
                            RuleDir = fbd.SelectedPath;
                            break;
                        case "tbAppProfile":
                            AppProfileDir = fbd.SelectedPath;
                            break;
                        case "tbRedist":
                            RedistDir = fbd.SelectedPath;
                            break;
                    }
                }
            }
            catch (Exception) {}
        }

        #endregion

        public override void RefreshPage(bool setDefault)
        {
            // Reads from UnchangedPolicy itself, not a clone, when setDefault is true.
            DefaultPolicy pc = setDefault == true ? UnchangedPolicy : policy;
            LogDir = pc.enginePolicy.Configuration.LogDir;
            RuleDir = pc.enginePolicy.Configuration.RuleDir;
            AppProfileDir = pc.enginePolicy.Configuration.AppProfileDir;
            RedistDir = pc.enginePolicy.Configuration.RedistDir;
        }

        protected override void SetTabImage()
        {
            IsModified = Changed(UnchangedPolicy.enginePolicy.Configuration, policy.enginePolicy.Configuration);
        }

    }
}
