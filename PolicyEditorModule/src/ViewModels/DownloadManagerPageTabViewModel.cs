using Unity;
using static PCmover.Infrastructure.DefaultPolicy;
using Prism.Events;
using PolicyEditorModule.Properties;

namespace PolicyEditorModule.ViewModels
{
    /// <summary>
    /// Editor tab for the download-manager page. Its only setting is whether the page is displayed.
    /// </summary>
    public class DownloadManagerPageTabViewModel : TabViewModelBase
    {
        #region Fields

        private bool _IsPageDisplayed;

        #endregion

        /// <summary>Initializes a new instance of the <see cref="DownloadManagerPageTabViewModel" /> class.</summary>
        /// <param name="container">The container.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        public DownloadManagerPageTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title     = Resources.DMTitle;
            BoxUri    = "/PolicyEditorModule;component/Assets/BoxLarge.png";
            HelpHtml = Resources.UiDMHelpTop;
            HelpURL = Resources.UiDMHelpURL;
            HelpBottom = Resources.UiDMHelpBottom;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [page displayed].
        /// </summary>
        /// <value><c>true</c> if [page displayed]; otherwise, <c>false</c>.</value>
        public bool IsPageDisplayed
        {
            get => _IsPageDisplayed;

            set => SetPolicyProperty(nameof(IsPageDisplayed),
                policy.downloadManagerPagePolicy,
                ref _IsPageDisplayed,
                value);
        }

        /// <summary>
        /// Refreshes the page.
        /// </summary>
        /// <param name="setDefault">if set to <c>true</c> [set default].</param>
        public override void RefreshPage(bool setDefault)
        {
            // With setDefault the value comes from UnchangedPolicy, and the setter writes it into
            // the live policy.
            var pagePolicy = setDefault ? UnchangedPolicy : policy;

            IsPageDisplayed = pagePolicy.downloadManagerPagePolicy.IsPageDisplayed;
        }

        /// <summary>
        /// Sets the image of the tab to indicate if the data has been modified for this tab.
        /// </summary>
        protected override void SetTabImage()
        {
            // Compares the section in both policies. A null policy on either side is passed to
            // Changed as null.
            IsModified = Changed(UnchangedPolicy?.downloadManagerPagePolicy, policy?.downloadManagerPagePolicy);
        }
    }
}
