using Unity;
using static PCmover.Infrastructure.DefaultPolicy;
using Prism.Events;
using PolicyEditorModule.Properties;

namespace PolicyEditorModule.ViewModels
{
    /// <summary>
    /// Editor tab for the custom-transfer page. An Unspecified selection forces the page to be
    /// displayed, because the page cannot be skipped automatically without a choice.
    /// </summary>
    public class CustomTransferPageTabViewModel : TabViewModelBase
    {
        #region Fields

        private bool _RefreshComplete;

        private bool _IsPageDisplayed;

        private CustomTransferSelection _Selection;

        #endregion

        /// <summary>Initializes a new instance of the <see cref="CustomTransferPageTabViewModel" /> class.</summary>
        /// <param name="container">The container.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        public CustomTransferPageTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title      = Resources.CTPTitle;
            HelpHtml = Resources.CTPHelpTop;
            HelpURL  = Resources.CTPHelpURL;
            HelpBottom = Resources.CTPHelpBotton;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [page displayed].
        /// </summary>
        /// <value><c>true</c> if [page displayed]; otherwise, <c>false</c>.</value>
        public bool IsPageDisplayed
        {
            get => _IsPageDisplayed;

            set => SetPolicyProperty(nameof(IsPageDisplayed),
                policy.customTransferPagePolicy,
                ref _IsPageDisplayed,
                value);
        }

        /// <summary>
        /// Gets a value indicating whether this instance can auto navigate.
        /// </summary>
        /// <value><c>true</c> if this instance can auto navigate; otherwise, <c>false</c>.</value>
        public bool CanAutoNavigate => Selection != CustomTransferSelection.Unspecified;

        /// <summary>
        /// Gets or sets the selection.
        /// </summary>
        /// <value>The selection.</value>
        public CustomTransferSelection Selection
        {
            get => _Selection;

            set
            {
                // Selection can be bound before a policy is loaded, and SetPolicyProperty needs
                // policy.customTransferPagePolicy, so the write is skipped until then.
                if (policy == null)
                {
                    return;
                }

                SetPolicyProperty(nameof(Selection),
                    policy.customTransferPagePolicy,
                    ref _Selection,
                    value);
                CheckAutoNavigation();
            }
        }

        /// <summary>
        /// Refreshes the page.
        /// </summary>
        /// <param name="setDefault">if set to <c>true</c> [set default].</param>
        public override void RefreshPage(bool setDefault)
        {
            var pagePolicy = setDefault ? UnchangedPolicy : policy;

            IsPageDisplayed = pagePolicy.customTransferPagePolicy.IsPageDisplayed;
            Selection = pagePolicy.customTransferPagePolicy.Selection;
            // The flag is set only after both values are loaded, so the auto-navigation check does
            // not force IsPageDisplayed while the values are still being copied in.
            _RefreshComplete = true;
            // Checked again here because the check inside the Selection setter ran before the flag
            // was set on the first refresh.
            CheckAutoNavigation();
        }

        /// <summary>
        /// Sets the image of the tab to indicate if the data has been modified for this tab.
        /// </summary>
        protected override void SetTabImage()
        {
            IsModified = Changed(UnchangedPolicy?.customTransferPagePolicy, policy?.customTransferPagePolicy);
        }

        /// <summary>
        /// Checks the navigation.
        /// </summary>
        private void CheckAutoNavigation()
        {
            if (!_RefreshComplete)
            {
                return;
            }

            // CanAutoNavigate is computed from Selection and has no setter of its own, so its
            // change must be raised explicitly.
            RaisePropertyChanged(nameof(CanAutoNavigate));
            if (!CanAutoNavigate)
            {
                // An Unspecified selection always turns the page on. Turning IsPageDisplayed off
                // while Selection stays Unspecified holds only until the next Selection change or
                // refresh.
                IsPageDisplayed = true;
            }
        }
    }
}
