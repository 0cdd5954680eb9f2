using Unity;
using static PCmover.Infrastructure.DefaultPolicy;
using Prism.Events;
using PolicyEditorModule.Properties;

namespace PolicyEditorModule.ViewModels
{
    /// <summary>
    /// Editor tab for the detailed button list. It shows the page flag and one flag per category
    /// button. The policy member names are prefixed Dbl, so the setters pass both names.
    /// </summary>
    public class DetailedButtonListTabViewModel : TabViewModelBase
    {
        #region Fields

        private bool _IsPageDisplayed;

        private bool _ShowAppButton;

        private bool _ShowDocsButton;

        private bool _ShowPicsButton;

        private bool _ShowVideoButton;

        private bool _ShowMusicButton;

        private bool _ShowOtherButton;

        private bool _ShowUserButton;

        private bool _ShowAdvancedButton;

        #endregion

        /// <summary>Initializes a new instance of the <see cref="DetailedButtonListTabViewModel" /> class.</summary>
        /// <param name="container">The container.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        public DetailedButtonListTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title     = Resources.DBLTitle;
            BoxUri    = "/PolicyEditorModule;component/Assets/BoxLarge.png";
            HelpHtml = Resources.UiDBLHelpTop;
            HelpURL = Resources.UiDBLHelpURL;
            HelpBottom = Resources.UiDBLHelpBottom;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the page should be displayed or not
        /// </summary>
        /// <value><c>true</c> if [page displayed]; otherwise, <c>false</c>.</value>
        public bool IsPageDisplayed
        {
            get => _IsPageDisplayed;

            set => SetPolicyProperty(nameof(IsPageDisplayed),
                policy.detailButtonListPolicy,
                ref _IsPageDisplayed,
                value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show application button].
        /// </summary>
        /// <value><c>true</c> if [show application button]; otherwise, <c>false</c>.</value>
        public bool ShowAppButton
        {
            get => _ShowAppButton;

            // The first name is the member written in detailButtonListPolicy. The last is the
            // view-model property raised for binding, because the two names differ.
            set => SetPolicyProperty(nameof(DetailButtonListPolicy.DblShowAppButton),
               policy.detailButtonListPolicy,
               ref _ShowAppButton,
               value,
               nameof(ShowAppButton));
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show documents button].
        /// </summary>
        /// <value><c>true</c> if [show documents button]; otherwise, <c>false</c>.</value>
        public bool ShowDocsButton
        {
            get => _ShowDocsButton;

            set => SetPolicyProperty(nameof(DetailButtonListPolicy.DblShowDocsButton),
               policy.detailButtonListPolicy,
               ref _ShowDocsButton,
               value,
               nameof(ShowDocsButton));
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show pics button].
        /// </summary>
        /// <value><c>true</c> if [show pics button]; otherwise, <c>false</c>.</value>
        public bool ShowPicsButton
        {
            get => _ShowPicsButton;

            set => SetPolicyProperty(nameof(DetailButtonListPolicy.DblShowPicsButton),
               policy.detailButtonListPolicy,
               ref _ShowPicsButton,
               value,
               nameof(ShowPicsButton));
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show video button].
        /// </summary>
        /// <value><c>true</c> if [show video button]; otherwise, <c>false</c>.</value>
        public bool ShowVideoButton
        {
            get => _ShowVideoButton;

            set => SetPolicyProperty(nameof(DetailButtonListPolicy.DblShowVideoButton),
               policy.detailButtonListPolicy,
               ref _ShowVideoButton,
               value,
               nameof(ShowVideoButton));
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show music button].
        /// </summary>
        /// <value><c>true</c> if [show music button]; otherwise, <c>false</c>.</value>
        public bool ShowMusicButton
        {
            get => _ShowMusicButton;

            set => SetPolicyProperty(nameof(DetailButtonListPolicy.DblShowMusicButton),
               policy.detailButtonListPolicy,
               ref _ShowMusicButton,
               value,
               nameof(ShowMusicButton));
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show other button].
        /// </summary>
        /// <value><c>true</c> if [show other button]; otherwise, <c>false</c>.</value>
        public bool ShowOtherButton
        {
            get => _ShowOtherButton;

            set => SetPolicyProperty(nameof(DetailButtonListPolicy.DblShowOtherButton),
               policy.detailButtonListPolicy,
               ref _ShowOtherButton,
               value,
               nameof(ShowOtherButton));
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show user button].
        /// </summary>
        /// <value><c>true</c> if [show user button]; otherwise, <c>false</c>.</value>
        public bool ShowUserButton
        {
            get => _ShowUserButton;

            set => SetPolicyProperty(nameof(DetailButtonListPolicy.DblShowUserButton),
               policy.detailButtonListPolicy,
               ref _ShowUserButton,
               value,
               nameof(ShowUserButton));
        }


        /// <summary>
        /// Gets or sets a value indicating whether [show advanced button].
        /// </summary>
        /// <value><c>true</c> if [show advanced button]; otherwise, <c>false</c>.</value>
        public bool ShowAdvancedButton
        {
            get => _ShowAdvancedButton;

            set => SetPolicyProperty(nameof(DetailButtonListPolicy.DblShowAdvancedButton),
               policy.detailButtonListPolicy,
               ref _ShowAdvancedButton,
               value,
               nameof(ShowAdvancedButton));
        }

        /// <summary>
        /// Refreshes the page.
        /// </summary>
        /// <param name="setDefault">if set to <c>true</c> [set default].</param>
        public override void RefreshPage(bool setDefault)
        {
            var pagePolicy = setDefault ? UnchangedPolicy : policy;
            // DblTitle, DblSelectedButton and DblRegion have no properties on this tab. On reset
            // they are copied straight into the live policy, since the setters below never touch
            // them.
            if (setDefault)
            {
                policy.detailButtonListPolicy.DblTitle = pagePolicy.detailButtonListPolicy.DblTitle;
                policy.detailButtonListPolicy.DblSelectedButton = pagePolicy.detailButtonListPolicy.DblSelectedButton;
                policy.detailButtonListPolicy.DblRegion = pagePolicy.detailButtonListPolicy.DblRegion;
            }

            // Each setter writes into policy.detailButtonListPolicy. A reset copies every shown
            // flag from UnchangedPolicy into the live policy.
            IsPageDisplayed = pagePolicy.detailButtonListPolicy.IsPageDisplayed;
            ShowAppButton = pagePolicy.detailButtonListPolicy.DblShowAppButton;
            ShowDocsButton = pagePolicy.detailButtonListPolicy.DblShowDocsButton;
            ShowPicsButton = pagePolicy.detailButtonListPolicy.DblShowPicsButton;
            ShowVideoButton = pagePolicy.detailButtonListPolicy.DblShowVideoButton;
            ShowMusicButton = pagePolicy.detailButtonListPolicy.DblShowMusicButton;
            ShowOtherButton = pagePolicy.detailButtonListPolicy.DblShowOtherButton;
            ShowUserButton = pagePolicy.detailButtonListPolicy.DblShowUserButton;
            ShowAdvancedButton = pagePolicy.detailButtonListPolicy.DblShowAdvancedButton;
        }

        /// <summary>
        /// Sets the image of the tab to indicate if the data has been modified for this tab.
        /// </summary>
        protected override void SetTabImage()
        {
            // The comparison covers the whole section, including the three members copied directly
            // during a reset.
            IsModified = Changed(UnchangedPolicy?.detailButtonListPolicy, policy?.detailButtonListPolicy);
        }
    }
}
