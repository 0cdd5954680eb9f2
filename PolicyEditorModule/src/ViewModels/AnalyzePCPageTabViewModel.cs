using Unity;
using static PCmover.Infrastructure.DefaultPolicy;
using Prism.Events;
using PolicyEditorModule.Properties;

namespace PolicyEditorModule.ViewModels
{
    /// <summary>
    /// Editor tab for the analyze-PC page section of the policy. Each property writes through to
    /// policy.analyzePCPagePolicy, and the tab is marked modified when that section differs from
    /// UnchangedPolicy.
    /// </summary>
    public class AnalyzePCPageTabViewModel : TabViewModelBase
    {
        #region Fields

        private bool _IsPageDisplayed;

        private bool _CustomTransfer;

        #endregion

        /// <summary>Initializes a new instance of the <see cref="AnalyzePCPageTabViewModel" /> class.</summary>
        /// <param name="container">The container.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        public AnalyzePCPageTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title     = Resources.APTitle;
            BoxUri    = "/PolicyEditorModule;component/Assets/BoxLarge.png";
            HelpHtml = Resources.UiAPHelpTop;
            HelpURL  = Resources.UiAPHelpURL;
            HelpBottom = Resources.UiAPHelpBottom;
        }

        #region Public properties

        /// <summary>
        /// Gets or sets a value indicating whether [page displayed].
        /// </summary>
        /// <value><c>true</c> if [page displayed]; otherwise, <c>false</c>.</value>
        public bool IsPageDisplayed
        {
            get => _IsPageDisplayed;

            set => SetPolicyProperty(nameof(IsPageDisplayed),
                policy.analyzePCPagePolicy,
                ref _IsPageDisplayed,
                value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether [custom transfer].
        /// </summary>
        /// <value><c>true</c> if [custom transfer]; otherwise, <c>false</c>.</value>
        public bool CustomTransfer
        {
            get => _CustomTransfer;

            set => SetPolicyProperty(nameof(CustomTransfer),
                policy.analyzePCPagePolicy,
                ref _CustomTransfer,
                value);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Refreshes the page.
        /// </summary>
        /// <param name="setDefault">if set to <c>true</c> [set default].</param>
        public override void RefreshPage(bool setDefault)
        {
            // Runs before any value is copied, so the check covers AnalyzePCPagePolicy against
            // this view model before the properties are set.
            CheckProperties(typeof(AnalyzePCPagePolicy), typeof(AnalyzePCPageTabViewModel), 0);
            RaisePropertyChanged(nameof(RefreshPage));

            // With setDefault the values come from UnchangedPolicy, but the setters still write
            // into policy. A reset therefore overwrites the edited policy rather than swapping
            // objects.
            var pagePolicy = setDefault ? UnchangedPolicy : policy;

            // Each assignment goes through SetPolicyProperty, so the live policy section receives
            // the value as well as the backing field.
            IsPageDisplayed = pagePolicy.analyzePCPagePolicy.IsPageDisplayed;
            CustomTransfer  = pagePolicy.analyzePCPagePolicy.CustomTransfer;
        }

        /// <summary>
        /// Sets the image of the tab to indicate if the data has been modified for this tab.
        /// </summary>
        protected override void SetTabImage()
        {
            // The null-conditional accesses let this run before either policy is loaded, passing
            // null sections to Changed.
            IsModified = Changed(UnchangedPolicy?.analyzePCPagePolicy, policy?.analyzePCPagePolicy);
        }
        #endregion
    }
}
