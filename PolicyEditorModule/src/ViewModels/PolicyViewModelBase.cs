/*
 * Shared base for the tab view models that PolicyEditorViewModel navigates into
 * PolicyEditorTabRegion. It keeps the tab title and the policy file path, takes the path from the
 * FilePath navigation parameter, and on each navigation publishes the events that show the UI and
 * engine policy tabs.
 */
using System;
using System.Linq;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.UiEvents;
using Elretra.Tools.Popups;
using PopupEvents = Elretra.Tools.Popups.PopupEvents;
using PolicyEditorModule.Properties;
using System.Resources;

namespace PolicyEditorModule.ViewModels
{
    public class PolicyViewModelBase : BindableBase, INavigationAware, IActiveAware
    {
        protected readonly IEventAggregator eventAggregator;

        string _Title;
        /// <summary>
        /// Used to bind the tab title
        /// </summary>
        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }

        string _FilePath;
        /// <summary>
        /// Policy file path for reference
        /// </summary>
        public string FilePath
        {
            get { return _FilePath; }
            set { SetProperty(ref _FilePath, value); }
        }

        /// <summary>
        /// Subscribing to this event throws NotSupportedException and unsubscribing does nothing,
        /// so changes to IsActive can be observed only through property change notification.
        /// </summary>
        public event EventHandler IsActiveChanged
        {
            add { throw new NotSupportedException(); }
            remove { }
        }

        bool _IsActive;
        public bool IsActive
        {
            get
            {
                return _IsActive;
            }
            set
            {
                SetProperty(ref _IsActive, value);
            }
        }

        public PolicyViewModelBase(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
        }
        /// <summary>
        /// Returning true makes Prism reuse an existing instance when the same view is navigated to
        /// again.
        /// </summary>
        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            
        }

        /// <summary>
        /// Store FilePath from the navigation parameters.
        /// </summary>
        /// <param name="navigationContext"></param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            NavigationParameters p = navigationContext.Parameters;
            // The cast expects the string FilePath parameter that PolicyEditorViewModel adds.
            FilePath = (string)p["FilePath"];

            eventAggregator.GetEvent<ShowUIPolicyTabs>().Publish(true);
            eventAggregator.GetEvent<ShowEnginePolicyTabs>().Publish();

        }
    }
}
