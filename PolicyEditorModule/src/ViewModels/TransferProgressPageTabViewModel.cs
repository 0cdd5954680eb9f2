/*
 * Tab for the transfer-progress page. Its single IsPageDisplayed flag is stored in the live
 * policy's transferEverythingProgressPagePolicy and compared against the same section of the
 * defaults snapshot.
 */
using Unity;

using PCmover.Infrastructure;

using Prism.Events;

namespace PolicyEditorModule.ViewModels
{
    public class TransferProgressPageTabViewModel : TabViewModelBase
    {
        private bool _IsPageDisplayed;

        public TransferProgressPageTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title = Properties.Resources.TPPTitle;
            BoxUri = "/PolicyEditorModule;component/Assets/BoxLarge.png";
            HelpHtml = Properties.Resources.UiTPPHelpTop;
            HelpURL = Properties.Resources.UiTPPHelpURL;
            HelpBottom = Properties.Resources.UiTPPHelpBottom;
        }

        public bool IsPageDisplayed
        {
            get { return _IsPageDisplayed; }
            set { SetPolicyProperty("IsPageDisplayed", policy.transferEverythingProgressPagePolicy, ref _IsPageDisplayed, value); }
        }

        /// <summary>
        /// On a reset the flag is read from the snapshot. The setter writes it into the live
        /// policy, and SetPolicyProperty then recomputes IsModified.
        /// </summary>
        public override void RefreshPage(bool setDefault)
        {
            var p = setDefault ? UnchangedPolicy : policy;

            IsPageDisplayed = p.transferEverythingProgressPagePolicy.IsPageDisplayed;
        }

        protected override void SetTabImage()
        {
            IsModified = Changed(UnchangedPolicy?.transferEverythingProgressPagePolicy, policy?.transferEverythingProgressPagePolicy);
        }
    }
}
