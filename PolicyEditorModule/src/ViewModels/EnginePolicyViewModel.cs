/*
 * Hosts the engine policy editor. When ShowEnginePolicyTabs is published, it navigates nine tab
 * views into "EngineTabRegion" and then sets the selected index to 0. DoReset acts on the tab
 * passed as its parameter: it is enabled only while that tab reports IsModified, and after a Yes
 * confirmation it calls RefreshPage(true) on the tab. OnLoaded publishes
 * OnResetRaiseCanExecuteChanged, which this class also subscribes to, so DoReset's availability is
 * re-checked on load. It is also re-checked whenever the selected tab index changes.
 */
using ElretraPopups = Elretra.Tools.Popups;
using Unity;
using static PCmover.Infrastructure.DefaultPolicy;
using PolicyEditorModule.Properties;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Diagnostics;
using System.Windows;
using TransferManager.Infrastructure.UiEvents;

namespace PolicyEditorModule.ViewModels
{
    public class EnginePolicyViewModel : PolicyViewModelBase
    {
        /// <summary>
        /// Passed to the popup helper so it can show the reset confirmation dialog.
        /// </summary>
        readonly IUnityContainer container;
        readonly IRegionManager regionManager;

        public EnginePolicyViewModel(IUnityContainer container,
            IEventAggregator eventAggregator,
            IRegionManager regionManager) : base(eventAggregator)
        {
            this.container = container;
            this.regionManager = regionManager;

            Title = Resources.EngineTitle;

            eventAggregator.GetEvent<ShowEnginePolicyTabs>().Subscribe(OnShowTabs);
            // The handler for this event re-evaluates DoReset, and this class also publishes the
            // event from OnLoadedCommand.
            eventAggregator.GetEvent<OnResetRaiseCanExecuteChanged>().Subscribe(OnResetRaiseCanExecute);

            // The tab view model is the command parameter, so CanDoResetCommand returns false
            // whenever no tab is bound.
            DoReset = new DelegateCommand<TabViewModelBase>(DoResetCommand, CanDoResetCommand);
            DoHelpLink = new DelegateCommand<string>(DoHelpLinkCommand, CanDoHelpLinkCommand);
            OnLoaded = new DelegateCommand(OnLoadedCommand, CanOnLoadedCommand);
        }


        private void OnShowTabs()
        {
            regionManager.RequestNavigate("EngineTabRegion", "SettingsTab");
            regionManager.RequestNavigate("EngineTabRegion", "ConnectionTab");
            regionManager.RequestNavigate("EngineTabRegion", "ReportsTab");
            regionManager.RequestNavigate("EngineTabRegion", "ConfigurationTab");
            regionManager.RequestNavigate("EngineTabRegion", "AutoRunTab");
            regionManager.RequestNavigate("EngineTabRegion", "ApplicationsTab");
            regionManager.RequestNavigate("EngineTabRegion", "RegistrationTab");
            regionManager.RequestNavigate("EngineTabRegion", "AlertsTab");
            regionManager.RequestNavigate("EngineTabRegion", "RulesTab");

            // Runs after all nine navigation requests so that the reset index also triggers the
            // DoReset re-check in the setter.
            SelectedTabIndex = 0;
        }

        #region Global Properties
        private int _SelectedTabIndex;
        public int SelectedTabIndex
        {
            get { return _SelectedTabIndex; }
            set
            {
                // There is no equality check, so every assignment raises PropertyChanged,
                // including one that repeats the same index.
                _SelectedTabIndex = value;
                RaisePropertyChanged(nameof(SelectedTabIndex));
                DoReset.RaiseCanExecuteChanged();    // Evaluates CanDoResetCommand
            }
        }
        public object SelectedItem { get; set; }
        #endregion Global Properties


        #region [DoReset Command]
        public DelegateCommand<TabViewModelBase> DoReset { get; private set; }

        /// <summary>
        /// Each evaluation with a non-null tab also publishes SetIsSaveable, so every
        /// RaiseCanExecuteChanged on DoReset fires that event as well.
        /// </summary>
        private bool CanDoResetCommand(TabViewModelBase tabViewModelBase)
        {
            if (tabViewModelBase != null)
            {
                eventAggregator.GetEvent<SetIsSaveable>().Publish();
                return tabViewModelBase.IsModified;
            }
            else
                return false;
        }

        /// <summary>
        /// Only a Yes answer resets the tab; RefreshPage(true) on the tab view models reloads their
        /// values from UnchangedPolicy rather than from the edited policy.
        /// </summary>
        private async void DoResetCommand(TabViewModelBase tabViewModelBase)
        {
            MessageBoxResult result = await ElretraPopups.WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.ResetWarning, Resources.CONFIRM, ElretraPopups.PopupEvents.MBType.YesNo, MessageBoxImage.Warning, MessageBoxResult.None);
            if (result == MessageBoxResult.Yes)
                tabViewModelBase.RefreshPage(true);
        }
        #endregion


        #region [DoHelpLink Command]
        public DelegateCommand<string> DoHelpLink { get; private set; }

        private bool CanDoHelpLinkCommand(string URL)
        {
            return true;
        }

        private void DoHelpLinkCommand(string URL)
        {
            // A null or relative URL makes the Uri constructor throw before the whitespace check
            // is reached.
            Uri uri = new Uri(URL);
            if (!string.IsNullOrWhiteSpace(uri.AbsoluteUri))
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri));
        }
        #endregion


        #region [OnLoaded Command]
        public DelegateCommand OnLoaded { get; private set; }

        private bool CanOnLoadedCommand()
        {
            return true;
        }

        private void OnLoadedCommand()
        {
            // Any subscriber runs, including this class's own OnResetRaiseCanExecute.
            eventAggregator.GetEvent<OnResetRaiseCanExecuteChanged>().Publish();
        }
        #endregion

        private void OnResetRaiseCanExecute()
        {
            DoReset.RaiseCanExecuteChanged();   // Always need to do Reset
        }
    }
}
