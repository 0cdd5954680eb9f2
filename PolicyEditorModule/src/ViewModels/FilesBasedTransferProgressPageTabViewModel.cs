/*
 * Edits the filesBasedTransferProgressPagePolicy section, which holds a single page-displayed
 * flag. The flag is written through SetPolicyProperty. RefreshPage reloads it from either the
 * edited policy or UnchangedPolicy, and SetTabImage sets IsModified by comparing the two sections.
 */
using Unity;
using PCmover.Infrastructure;
using static PCmover.Infrastructure.DefaultPolicy;
using PolicyEditorModule.Properties;
using Prism.Events;

namespace PolicyEditorModule.ViewModels
{
    public class FilesBasedTransferProgressPageTabViewModel : TabViewModelBase
    {
        public FilesBasedTransferProgressPageTabViewModel(IUnityContainer container,
            IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title = Resources.FBTPTitle;

            BoxUri = "/PolicyEditorModule;component/Assets/BoxLarge.png";
            HelpHtml = Resources.UiFBTPHelpTop;
            HelpURL = Resources.UiFBTPHelpURL;
            HelpBottom = Resources.UiFBTPHelpBottom;
        }

        #region Page Control Properties
        private bool _IsPageDisplayed;
        public bool IsPageDisplayed
        {
            get { return _IsPageDisplayed; }
            set
            {
                this.SetPolicyProperty(nameof(IsPageDisplayed), policy.filesBasedTransferProgressPagePolicy,
                    ref _IsPageDisplayed, value, nameof(IsPageDisplayed));
            }
        }
        #endregion

        public override void RefreshPage(bool setDefault)
        {
            // Called with the policy section type, this view model type and 0 before any values
            // are loaded.
            CheckProperties(typeof(FilesBasedTransferProgressPagePolicy), typeof(FilesBasedTransferProgressPageTabViewModel),
                0);
            // setDefault true takes the value from UnchangedPolicy, so a confirmed reset restores
            // this page.
            DefaultPolicy pPol = (setDefault ? UnchangedPolicy : policy);

            // Page Control Properties
            IsPageDisplayed = pPol.filesBasedTransferProgressPagePolicy.IsPageDisplayed;

            RaisePropertyChanged(nameof(RefreshPage));
        }

        protected override void SetTabImage()
        {
            // A null policy on either side passes null to Changed.
            IsModified = Changed(UnchangedPolicy?.filesBasedTransferProgressPagePolicy, policy?.filesBasedTransferProgressPagePolicy);
        }
    }
}
