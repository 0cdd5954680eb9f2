/*
 * Tab for the transfer-complete page settings. IsPageDisplayed and Restart write through to the
 * live policy's transferCompletePagePolicy, and the tab counts as modified when that section
 * differs from the same section of the defaults snapshot.
 */
using Unity;

using PCmover.Infrastructure;

using Prism.Events;

namespace PolicyEditorModule.ViewModels
{
    public class TransferCompletePageTabViewModel : TabViewModelBase
    {
        private bool _IsPageDisplayed;
        private bool _Restart;

        public TransferCompletePageTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title = Properties.Resources.TCPTitle;
            BoxUri = "/PolicyEditorModule;component/Assets/BoxLarge.png";
            HelpHtml = Properties.Resources.UiTCPHelpTop;
            HelpURL = Properties.Resources.UiTCPHelpURL;
            HelpBottom = Properties.Resources.UiTCPHelpBottom;
        }

        public bool IsPageDisplayed
        {
            get { return _IsPageDisplayed; }
            set { SetPolicyProperty("IsPageDisplayed", policy.transferCompletePagePolicy, ref _IsPageDisplayed, value); }
        }     
        public bool Restart
        {
            get { return _Restart; }
            set { SetPolicyProperty("Restart", policy.transferCompletePagePolicy, ref _Restart, value); }
        }

        /// <summary>
        /// Both setters below go through SetPolicyProperty, which calls SetTabImage, so no separate
        /// recompute is needed. The live policy must already be set, even for a reset.
        /// </summary>
        public override void RefreshPage(bool setDefault)
        {
            var p = setDefault ? UnchangedPolicy : policy;

            // Upload has no property on this view model, so a reset copies it onto the live
            // section directly; the setters below copy the rest.
            if (setDefault)
            {
                // DO NOT USE SetPolicyProperty
                policy.transferCompletePagePolicy.Upload = p.transferCompletePagePolicy.Upload;
            }

            IsPageDisplayed = p.transferCompletePagePolicy.IsPageDisplayed;
            Restart = p.transferCompletePagePolicy.Restart;
        }

        /// <summary>
        /// Either side may be null, since UnchangedPolicy stays unset until the first PolicyUpdated
        /// or PolicyTypeChanged.
        /// </summary>
        protected override void SetTabImage()
        {
            IsModified = Changed(UnchangedPolicy?.transferCompletePagePolicy, policy?.transferCompletePagePolicy);
        }
    }
}
