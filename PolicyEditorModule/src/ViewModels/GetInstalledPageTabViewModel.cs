/*
 * Edits the get-installed page section of the policy: whether the page is shown and a three-state
 * EULA acceptance flag. RefreshPage loads both values from either the unchanged policy or the
 * working policy and then marks the refresh complete. Changing the EULA flag writes it into the
 * policy, updates the tab's modified marker and rechecks auto navigation. Once a refresh has
 * completed, that check forces the page to be displayed whenever the EULA is not accepted.
 */
using Prism.Commands;
using Prism.Events;

using PCmover.Infrastructure;
using static PCmover.Infrastructure.DefaultPolicy;
using PCmover.Tools;

using Unity;
using System.Windows;
using PolicyEditorModule.Properties;

namespace PolicyEditorModule.ViewModels
{
    class GetInstalledPageTabViewModel : TabViewModelBase
    {
        private bool _RefreshComplete = false;
        private bool _IsPageDisplayed;
        public bool IsPageDisplayed
        {
            get { return _IsPageDisplayed; }
            set { SetPolicyProperty(nameof(IsPageDisplayed), policy.getInstalledPagePolicy, ref _IsPageDisplayed, value); }
        }

        /// <summary>
        /// Only an explicit true counts, so both null and false block auto navigation.
        /// </summary>
        public bool CanAutoNavigate { get => GiIsEULAAccepted == true; }

        public bool? GiIsEULAAccepted
        {
            // Yields null while no policy is loaded, which also makes CanAutoNavigate false.
            get => (policy == null) ? null : ConvertTristateToThreeState(policy.getInstalledPagePolicy.GiIsEULAAccepted);
            set
            {
                policy.getInstalledPagePolicy.GiIsEULAAccepted = ConvertThreeStateToTristate(value);
                SetTabImage();
                RaisePropertyChanged(nameof(GiIsEULAAccepted));
                CheckAutoNavigation();
            }
        }
        public GetInstalledPageTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title = Resources.GITitle;
            HelpHtml = Resources.UiGIHelpTop;
            HelpURL = Resources.UiGIHelpURL;
            HelpBottom = Resources.UiGIHelpBottom;
        }

        public override void RefreshPage(bool setDefault)
        {
            // Fudge 1: CanAutoNavigate has no policy property.
            CheckProperties(typeof(GetInstalledPagePolicy), typeof(GetInstalledPageTabViewModel), 1);

            var p = setDefault ? UnchangedPolicy : policy;

            IsPageDisplayed = p.getInstalledPagePolicy.IsPageDisplayed;
            GiIsEULAAccepted = ConvertTristateToThreeState(p.getInstalledPagePolicy.GiIsEULAAccepted);
            // Set only after both values are loaded, so the EULA setter above skips the navigation
            // check during loading and one check runs at the end.
            _RefreshComplete = true;
            CheckAutoNavigation();
        }

        protected override void SetTabImage() => IsModified = Changed(UnchangedPolicy?.getInstalledPagePolicy, policy?.getInstalledPagePolicy);

        private void CheckAutoNavigation()
        {
            if (!_RefreshComplete) return;
            RaisePropertyChanged(nameof(CanAutoNavigate));
            // This can only turn the page on; an accepted EULA leaves IsPageDisplayed as it is.
            if (!CanAutoNavigate) IsPageDisplayed = true;
        }
    }
}
