/*
 * Tab for the welcome page policy. Its two flags, for the Advanced and Next buttons, are kept
 * mutually exclusive: setting either one true while the other is true clears the other. Both write
 * through to welcomePagePolicy, and the tab is modified when that section differs from the same
 * section of the defaults snapshot.
 */
using Unity;

using PCmover.Infrastructure;

using Prism.Events;

using System.Windows;

namespace PolicyEditorModule.ViewModels
{
    public class WelcomePageTabViewModel : TabViewModelBase
    {
        private bool _WpAdvancedClicked;
        private bool _WpNextClicked;

        public bool WpAdvancedClicked
        {
            get { return _WpAdvancedClicked; }
            set
            {
                SetPolicyProperty("WpAdvancedClicked",policy.welcomePagePolicy, ref _WpAdvancedClicked, value);
                // Example: with Next true, setting Advanced true stores it, sees both flags true
                // and sets Next false. That nested setter then finds Advanced true and Next false
                // and stops. Both flags may be false together.
                if (_WpAdvancedClicked && _WpNextClicked)
                    WpNextClicked = false;
            }
        }
        public bool WpNextClicked
        {
            get { return _WpNextClicked; }
            set
            {
                SetPolicyProperty("WpNextClicked", policy.welcomePagePolicy, ref _WpNextClicked, value);
                if (_WpAdvancedClicked && _WpNextClicked)
                    WpAdvancedClicked = false;
            }
        }

        public WelcomePageTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title = Properties.Resources.WPTitle;
            BoxUri = "/PolicyEditorModule;component/Assets/BoxLarge.png";
            HelpHtml = Properties.Resources.UiWPHelpTop;
            HelpURL = Properties.Resources.UiWPHelpURL;
            HelpBottom = Properties.Resources.UiWPHelpBottom;
        }

        public override void RefreshPage(bool setDefault)
        {
            // Runs on every refresh. A count mismatch shows a message box, but the refresh carries
            // on.
            CheckProperties(typeof(DefaultPolicy.WelcomePagePolicy), typeof(WelcomePageTabViewModel), 0);

            var p = setDefault ? UnchangedPolicy : policy;

            // Order matters when the source has both flags true: Advanced is set first, then
            // setting Next clears it, leaving Next true and Advanced false.
            WpAdvancedClicked = p.welcomePagePolicy.WpAdvancedClicked;
            WpNextClicked = p.welcomePagePolicy.WpNextClicked;

            SetTabImage();
            this.RaisePropertyChanged(nameof(RefreshPage));
        }

        protected override void SetTabImage()
        {
            IsModified =  Changed(UnchangedPolicy?.welcomePagePolicy, policy?.welcomePagePolicy);
        }
    }
}
