using System;
using System.Collections.ObjectModel;
using System.Linq;
using Unity;
using static PCmover.Infrastructure.DefaultPolicy;
using Prism.Commands;
using Prism.Events;
using PolicyEditorModule.Properties;

namespace PolicyEditorModule.ViewModels
{
    /// <summary>
    /// Editor tab for the list of applications in sectionApplicationsPolicy. Editing works on the
    /// selected item in place and keeps a copy so that Cancel can put the old values back.
    /// </summary>
    public class ApplicationPageTabViewModel : TabViewModelBase
    {
        #region Fields

        private Application _OriginalApplication;

        private ObservableCollection<Application> _Applications;

        private Application _SelectedApplication;

        private bool _IsAppPopupOpen;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationPageTabViewModel" /> class.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        public ApplicationPageTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title     = Resources.APPTitle;
            BoxUri    = "/PolicyEditorModule;component/Assets/BoxLarge.png";
            OnAppEdit = new DelegateCommand(OnAppEditCommand, CanOnAppEditCommand);
            OnAppRemove = new DelegateCommand(OnAppRemoveCommand, CanOnAppRemoveCommand);
            OnAppChanged = new DelegateCommand(OnAppChangedCommand, CanOnAppChangedCommand);
            OnAppCanceled = new DelegateCommand(OnAppCanceledCommand, CanOnAppCanceledCommand);
            HelpHtml = Resources.UiAPPHelpTop;
            HelpURL  = Resources.UiAPPHelpURL;
            HelpBottom = Resources.UiAPPHelpBottom;
        }

        /// <summary>
        /// Gets or sets the applications.
        /// </summary>
        /// <value>The applications.</value>
        public ObservableCollection<Application> Applications
        {
            get => _Applications;

            // The setter is private so the collection is only replaced from RefreshPage, which
            // reads it from the chosen policy.
            private set => SetPolicyProperty(nameof(Applications),
                policy.sectionApplicationsPolicy,
                ref _Applications,
                value);
        }

        /// <summary>
        /// Gets or sets the selected application.
        /// </summary>
        /// <value>The selected application.</value>
        public Application SelectedApplication
        {
            get => _SelectedApplication;

            set
            {
                // Edit and Remove depend on there being a selection, so their enabled state is
                // re-queried on every change.
                SetProperty(ref _SelectedApplication, value);
                OnAppEdit.RaiseCanExecuteChanged();
                OnAppRemove.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is application popup open.
        /// </summary>
        /// <value><c>true</c> if this instance is application popup open; otherwise, <c>false</c>.</value>
        public bool IsAppPopupOpen
        {
            get => _IsAppPopupOpen;

            set => SetProperty(ref _IsAppPopupOpen, value);
        }

        /// <summary>
        /// Refreshes the page.
        /// </summary>
        /// <param name="setDefault">if set to <c>true</c> [set default].</param>
        public override void RefreshPage(bool setDefault)
        {
            var pagePolicy = setDefault ? UnchangedPolicy : policy;

            // Assigns the policy's own collection rather than a copy, so removing or replacing
            // items changes the policy list directly. After a reset with setDefault, the edited
            // policy gets its own copy of the UnchangedPolicy items.
            var pageApplications = pagePolicy.sectionApplicationsPolicy.Applications;
            Applications = setDefault && pageApplications != null
                ? new ObservableCollection<Application>(pageApplications.Select(x => new Application
                {
                    Id = x.Id,
                    Name = x.Name,
                    Publisher = x.Publisher,
                    Selected = x.Selected
                }))
                : pageApplications;
        }

        /// <summary>
        /// Sets the image of the tab to indicate if the data has been modified for this tab.
        /// </summary>
        protected override void SetTabImage()
        {
            IsModified = Changed(UnchangedPolicy?.sectionApplicationsPolicy, policy?.sectionApplicationsPolicy);
        }

        /// <summary>
        /// Gets or sets the on application edit.
        /// </summary>
        /// <value>The on application edit.</value>
        public DelegateCommand OnAppEdit { get; private set; }

        /// <summary>
        /// Cans The on application edit command.
        /// </summary>
        /// <returns>true if it is okay to run the edit command; otherwise false.</returns>
        private bool CanOnAppEditCommand()
        {
            return SelectedApplication != null;
        }

        /// <summary>
        /// Called when [application edit command].
        /// </summary>
        private void OnAppEditCommand()
        {
            // Copies only Id, Name, Publisher and Selected. Any other member of Application is not
            // kept, so Cancel cannot restore it.
            _OriginalApplication = new Application
            {
                Id = SelectedApplication.Id,
                Name = SelectedApplication.Name,
                Publisher = SelectedApplication.Publisher,
                Selected = SelectedApplication.Selected
            };

            IsAppPopupOpen = true;
        }

        /// <summary>
        /// Gets or sets the on application remove.
        /// </summary>
        /// <value>The on application remove.</value>
        public DelegateCommand OnAppRemove { get; private set; }

        /// <summary>
        /// Cans The on application remove command.
        /// </summary>
        /// <returns>true if the on application remove can run; otherwise false.</returns>
        private bool CanOnAppRemoveCommand()
        {
            return SelectedApplication != null;
        }

        /// <summary>
        /// Called when [application remove command].
        /// </summary>
        private void OnAppRemoveCommand()
        {
            // Matches by Id rather than by reference. If no item has that Id, FirstOrDefault
            // yields null and Remove does nothing. With duplicate Ids, only the first match is
            // removed.
            Applications.Remove(Applications.FirstOrDefault(x => x.Id == SelectedApplication.Id));
            // Reassigns the collection through the policy setter so the change is pushed back and
            // the tab's modified state can update.
            RefreshPage(false);
        }

        /// <summary>
        /// Gets or sets the on applicationt changed.
        /// </summary>
        /// <value>The on applicationt changed.</value>
        public DelegateCommand OnAppChanged { get; private set; }

        /// <summary>
        /// Cans the on application command.
        /// </summary>
        /// <returns>true if an opportunity to change the status; otherwise false.</returns>
        private bool CanOnAppChangedCommand()
        {
            return true;
        }

        /// <summary>
        /// Called when [application command].
        /// </summary>
        private void OnAppChangedCommand()
        {
            // The popup edits the selected item in place, so there is nothing to copy on OK. The
            // refresh only re-syncs the policy with the collection.
            RefreshPage(false);
            IsAppPopupOpen = false;
        }

        /// <summary>
        /// Gets or sets the on application canceled.
        /// </summary>
        /// <value>The on application canceled.</value>
        public DelegateCommand OnAppCanceled { get; private set; }

        /// <summary>
        /// Cans the on application canceled command.
        /// </summary>
        /// <returns>true is the cancel can be canceled, otherwise false.</returns>
        private bool CanOnAppCanceledCommand()
        {
            return true;
        }

        /// <summary>
        /// Called when [application canceled command].
        /// </summary>
        private void OnAppCanceledCommand()
        {
            // IndexOf uses the current selection. This assumes the popup was opened through
            // OnAppEditCommand, so _OriginalApplication holds that item's copy.
            var location = Applications.IndexOf(SelectedApplication);
            // Puts the copy back in place of the edited object, so SelectedApplication no longer
            // refers to an item in the list.
            Applications[location] = _OriginalApplication;
            RefreshPage(false);
            IsAppPopupOpen = false;
        }
    }
}
