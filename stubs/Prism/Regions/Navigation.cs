// Stand-in for Prism 6 (Prism.Wpf), which no registry serves: only the members the tree calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Prism.Common;

namespace Prism.Regions
{
    /// <summary> Values handed to the views of a navigation, by key. </summary>
    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        /// <summary> The value of the key, or null when it was not added. </summary>
        public object this[string key] => _entries.FirstOrDefault(entry => entry.Key == key).Value;

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary> One navigation: its target and parameters, as seen by the views it concerns. </summary>
    public class NavigationContext
    {
        public NavigationContext(IRegionNavigationService navigationService, Uri uri) : this(navigationService, uri, null)
        {
        }

        public NavigationContext(IRegionNavigationService navigationService, Uri uri, NavigationParameters navigationParameters)
        {
            NavigationService = navigationService;
            Uri = uri;
            Parameters = navigationParameters ?? new NavigationParameters();
        }

        public IRegionNavigationService NavigationService { get; }

        /// <summary> The target view's name; null when a view is being closed. </summary>
        public Uri Uri { get; }

        /// <summary> Never null. </summary>
        public NavigationParameters Parameters { get; }
    }

    /// <summary> A view or view model told about navigations to and from it. </summary>
    public interface INavigationAware
    {
        /// <summary> Whether this existing view serves the navigation; if not, a new view is created. </summary>
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    /// <summary> An active view or view model that must agree before the region navigates away from it. </summary>
    public interface IConfirmNavigationRequest : INavigationAware
    {
        /// <summary> Calls <paramref name="continuationCallback"/> with true to go on, false (or never) to stop. </summary>
        void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback);
    }

    /// <summary> Navigates one region. </summary>
    public interface IRegionNavigationService
    {
        IRegion Region { get; }

        void RequestNavigate(Uri target, NavigationParameters navigationParameters);
    }

    /// <summary>
    /// Navigates a region to a view named by the target: the active views (and their view models) confirm
    /// first; then an existing view of that type name that agrees to be the target is reused, or a new one is
    /// resolved from the container by that name and added; the old active views hear OnNavigatedFrom, the
    /// target is activated and hears OnNavigatedTo.
    /// </summary>
    internal class RegionNavigationService : IRegionNavigationService
    {
        public RegionNavigationService(IRegion region)
        {
            Region = region;
        }

        public IRegion Region { get; }

        public void RequestNavigate(Uri target, NavigationParameters navigationParameters)
        {
            var navigationContext = new NavigationContext(this, target, navigationParameters);
            object[] activeViews = Region.ActiveViews.ToArray();

            var confirmers = new List<IConfirmNavigationRequest>();
            foreach (object view in activeViews)
            {
                MvvmHelpers.ViewAndViewModelAction<IConfirmNavigationRequest>(view, confirmers.Add);
            }
            Confirm(confirmers, 0, navigationContext, () => Navigate(navigationContext, activeViews));
        }

        /// <summary> Asks each in turn; the next is asked only after the previous one agreed. </summary>
        private static void Confirm(List<IConfirmNavigationRequest> confirmers, int index, NavigationContext navigationContext, Action proceed)
        {
            if (index == confirmers.Count)
            {
                proceed();
                return;
            }
            confirmers[index].ConfirmNavigationRequest(navigationContext, confirmed =>
            {
                if (confirmed) Confirm(confirmers, index + 1, navigationContext, proceed);
            });
        }

        private void Navigate(NavigationContext navigationContext, object[] previousActiveViews)
        {
            object view = LoadContent(navigationContext);

            foreach (object previous in previousActiveViews.Where(previous => !ReferenceEquals(previous, view)))
            {
                MvvmHelpers.ViewAndViewModelAction<INavigationAware>(previous, aware => aware.OnNavigatedFrom(navigationContext));
            }
            Region.Activate(view);
            MvvmHelpers.ViewAndViewModelAction<INavigationAware>(view, aware => aware.OnNavigatedTo(navigationContext));
        }

        private object LoadContent(NavigationContext navigationContext)
        {
            string viewName = navigationContext.Uri.OriginalString;

            foreach (object candidate in Region.Views.Where(v => v.GetType().Name == viewName || v.GetType().FullName == viewName).ToList())
            {
                bool isTarget = true;
                MvvmHelpers.ViewAndViewModelAction<INavigationAware>(candidate, aware => isTarget &= aware.IsNavigationTarget(navigationContext));
                if (isTarget) return candidate;
            }

            object view = ServiceLocator.Current.GetInstance<object>(viewName);
            Region.Add(view);
            return view;
        }
    }
}
