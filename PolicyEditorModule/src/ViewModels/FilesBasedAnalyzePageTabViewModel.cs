/*
 * Edits the filesBasedAnalyzePagePolicy section of the policy through three boolean properties.
 * Each setter writes through SetPolicyProperty into that section. RefreshPage reloads all three
 * from either the edited policy or UnchangedPolicy, and SetTabImage sets IsModified by comparing
 * the two sections.
 */
using Unity;
using PCmover.Infrastructure;
using static PCmover.Infrastructure.DefaultPolicy;
using PolicyEditorModule.Properties;
using Prism.Events;

namespace PolicyEditorModule.ViewModels
{
    public class FilesBasedAnalyzePageTabViewModel : TabViewModelBase
    {
        public FilesBasedAnalyzePageTabViewModel(IUnityContainer container,
            IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title = Resources.FBATitle;

            // Pack URI for an image resource inside the PolicyEditorModule assembly.
            BoxUri = "/PolicyEditorModule;component/Assets/BoxLarge.png";
            HelpHtml = Resources.UiFBAHelpTop;
            HelpURL = Resources.UiFBAHelpURL;
            HelpBottom = Resources.UiFBAHelpBottom;
        }

        #region Page Control Properties
        private bool _IsPageDisplayed;
        public bool IsPageDisplayed
        {
            get { return _IsPageDisplayed; }
            set
            {
                // SetPolicyProperty gets the policy member name, the policy section and the
                // backing field, so the property and the policy are updated together.
                this.SetPolicyProperty(nameof(IsPageDisplayed), policy.filesBasedAnalyzePagePolicy,
                    ref _IsPageDisplayed, value, nameof(IsPageDisplayed));
            }
        }
        #endregion


        #region FilesBasedAnalyzePage Properties
        private bool _AllowCustomization;
        public bool AllowCustomization
        {
            get { return _AllowCustomization; }
            set
            {
                this.SetPolicyProperty(nameof(AllowCustomization), policy.filesBasedAnalyzePagePolicy,
                    ref _AllowCustomization, value, nameof(AllowCustomization));
            }
        }

        private bool _CustomTransfer;
        public bool CustomTransfer
        {
            get { return _CustomTransfer; }
            set
            {
                this.SetPolicyProperty(nameof(CustomTransfer), policy.filesBasedAnalyzePagePolicy,
                    ref _CustomTransfer, value, nameof(CustomTransfer));
            }
        }
        #endregion

        public override void RefreshPage(bool setDefault)
        {
            // Called first, with the policy section type, this view model type and 0.
            CheckProperties(typeof(FilesBasedAnalyzePagePolicy), typeof(FilesBasedAnalyzePageTabViewModel),
                0);
            // setDefault true takes the values from UnchangedPolicy, which is how a confirmed
            // reset restores this page.
            DefaultPolicy pPol = (setDefault ? UnchangedPolicy : policy);

            // Page Control Properties
            IsPageDisplayed = pPol.filesBasedAnalyzePagePolicy.IsPageDisplayed;

            // FilesBasedAnalyzePage Properties
            AllowCustomization = pPol.filesBasedAnalyzePagePolicy.AllowCustomization;
            CustomTransfer = pPol.filesBasedAnalyzePagePolicy.CustomTransfer;

            // Notifies listeners bound to the name RefreshPage that a reload finished.
            RaisePropertyChanged(nameof(RefreshPage));
        }

        protected override void SetTabImage()
        {
            // If either policy is null, Changed receives null for that side.
            IsModified = Changed(UnchangedPolicy?.filesBasedAnalyzePagePolicy, policy?.filesBasedAnalyzePagePolicy);
        }
    }
}
