/*
 * Hosts the user-interface policy tabs and the commands they share. ShowUIPolicyTabs navigates the
 * listed tab views into UITabRegion and selects the first one. Reset enablement is driven by
 * events: a tab's IsModified setter publishes OnResetRaiseCanExecuteChanged, this class
 * re-evaluates DoReset, and each evaluation that has a tab publishes SetIsSaveable. DoReset asks
 * for confirmation in a Yes/No dialog before telling the tab to reload its defaults, and
 * DoHelpLink opens a tab's help address.
 */
using Unity;

using PolicyEditorModule.Views;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

using System;
using System.Diagnostics;
using System.Windows;

using TransferManager.Infrastructure.UiEvents;

using WPFPopUp = Elretra.Tools.Popups.WPFMessageBox;
using PopupEvents = Elretra.Tools.Popups.PopupEvents;

namespace PolicyEditorModule.ViewModels
{
    public class UIPolicyViewModel : PolicyViewModelBase
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;
        private int _SelectedTabIndex;

        public UIPolicyViewModel(IUnityContainer container, IEventAggregator eventAggregator, IRegionManager regionManager) : base(eventAggregator)
        {
            this.container = container;
            this.regionManager = regionManager;
            Title = Properties.Resources.UserInterfaceTitle;

            eventAggregator.GetEvent<ShowUIPolicyTabs>().Subscribe(OnShowTabs);
            eventAggregator.GetEvent<OnResetRaiseCanExecuteChanged>().Subscribe(OnResetRaiseCanExecute);

            DoReset = new DelegateCommand<TabViewModelBase>(DoResetCommand, CanDoResetCommand);
            DoHelpLink = new DelegateCommand<string>(DoHelpLinkCommand, CanDoHelpLinkCommand);
            OnLoaded = new DelegateCommand(OnLoadedCommand, CanOnLoadedCommand);
        }

        /// <summary>
        /// Raises the change notification and re-evaluates DoReset on every assignment, including
        /// the same index, so the reset button follows the selection.
        /// </summary>
        public int SelectedTabIndex
        {
            get { return _SelectedTabIndex; }
            set
            {
                _SelectedTabIndex = value;
                RaisePropertyChanged(nameof(SelectedTabIndex));
                DoReset.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The bool payload is ignored. Each view is requested into the same UITabRegion, and the
        /// selection is then put back to index 0.
        /// </summary>
        private void OnShowTabs(bool obj)
        {
            regionManager.RequestNavigate("UITabRegion", "GeneralView");
            regionManager.RequestNavigate("UITabRegion", "WelcomePageTabView");
            regionManager.RequestNavigate("UITabRegion", "LicensePageTabView");
            regionManager.RequestNavigate("UITabRegion", "GetInstalledPageTabView");
            regionManager.RequestNavigate("UITabRegion", "AdvancedOptionsPageTabView");
            regionManager.RequestNavigate("UITabRegion", "FindPCPageTabView");
            regionManager.RequestNavigate("UITabRegion", "AnalyzePCPageTabView");
            regionManager.RequestNavigate("UITabRegion", "CustomTransferPageTab");
            regionManager.RequestNavigate("UITabRegion", "SelectImagePageTabView");
            regionManager.RequestNavigate("UITabRegion", "FilesBasedTransferPageTabView");
            regionManager.RequestNavigate("UITabRegion", "FilesBasedAnalyzePageTabView");
            regionManager.RequestNavigate("UITabRegion", "ProfileMigratorView");
            regionManager.RequestNavigate("UITabRegion", "AdvancedTabView");
            regionManager.RequestNavigate("UITabRegion", "ApplicationPageTabView");
            regionManager.RequestNavigate("UITabRegion", "DetailedButtonListTabView");
            regionManager.RequestNavigate("UITabRegion", "DocumentsPageTabView");
            regionManager.RequestNavigate("UITabRegion", "UsersPageTabView");
            regionManager.RequestNavigate("UITabRegion", "TransferCompletePageTabView");

            SelectedTabIndex = 0;         // Show first tab
        }

        #region DoReset
        public DelegateCommand<TabViewModelBase> DoReset { get; private set; }
        /// <summary>
        /// Reset is enabled only when a tab is passed and that tab reports IsModified; a null
        /// parameter disables it.
        /// </summary>
        private bool CanDoResetCommand(TabViewModelBase tabViewModelBase)
        {
            // NOTE: Can't use Bindable(IsModified) because it will not be updated in some cases
            // Where the IsModified is updated in this class.
            if (tabViewModelBase != null)
            {
                // This is a side effect of every evaluation that has a tab: publishing
                // SetIsSaveable here keeps the save state in step with each reset re-check.
                eventAggregator.GetEvent<SetIsSaveable>().Publish();
                return tabViewModelBase.IsModified;
            }
            return false;
        }
        /// <summary>
        /// As a command handler this is async void. Only a Yes answer reloads the tab through
        /// RefreshPage(true), which writes the snapshot values into the live policy.
        /// </summary>
        private async void DoResetCommand(TabViewModelBase tabViewModelBase)
        {
            var result = await WPFPopUp.ShowDialogAsync(container, eventAggregator,
                Properties.Resources.ResetWarning, Properties.Resources.CONFIRM,
                PopupEvents.MBType.YesNo, MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
                tabViewModelBase.RefreshPage(true);
        }
        private void OnResetRaiseCanExecute()
        {
            DoReset.RaiseCanExecuteChanged();
        }
        #endregion

        #region OnLoaded
        public DelegateCommand OnLoaded { get; private set; }
        private bool CanOnLoadedCommand()
        {
            return true;
        }
        /// <summary>
        /// Publishing the reset event once the view has loaded makes DoReset re-evaluate against
        /// the bound tab at that point.
        /// </summary>
        private void OnLoadedCommand()
        {
            eventAggregator.GetEvent<OnResetRaiseCanExecuteChanged>().Publish();
        }
        #endregion

        #region DoHelpLink
        public DelegateCommand<string> DoHelpLink { get; private set; }
        private bool CanDoHelpLinkCommand(string URL)
        {
            return true;
        }
        /// <summary>
        /// new Uri throws on null or on a string it cannot parse as an absolute URI. Otherwise its
        /// absolute form is handed to Process.Start.
        /// </summary>
        private void DoHelpLinkCommand(string URL)
        {
            var uri = new Uri(URL);
            if (!string.IsNullOrWhiteSpace(uri.AbsoluteUri))
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri));
        }
        #endregion
    }
}
