using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using Prism.Events;
using Prism.Mvvm;
using Unity;

namespace Elretra.Tools.Popups
{
    /// <summary>
    /// Base of the view model of a window (or tab) that hosts popups. When <see cref="PopupEvents.ShowPopup"/> is
    /// published on its aggregator it resolves the view from its container, opens it and keeps its
    /// <see cref="PopupData"/> in <see cref="Popups"/>, which the popup host binds to, until the popup closes.
    /// </summary>
    public class PopupContainerViewModelBase : BindableBase
    {
        protected IUnityContainer container;
        protected IEventAggregator eventAggregator;

        /// <summary>
        /// Popups are created and closed on the thread that built the view model (the UI thread).
        /// </summary>
        private readonly SynchronizationContext _syncContext = SynchronizationContext.Current;

        /// <summary>
        /// For design only: hosts no popups.
        /// </summary>
        public PopupContainerViewModelBase()
        {
        }

        public PopupContainerViewModelBase(IUnityContainer container, IEventAggregator eventAggregator)
        {
            this.container = container;
            this.eventAggregator = eventAggregator;
            eventAggregator.GetEvent<PopupEvents.ShowPopup>().Subscribe(OnShowPopup, ThreadOption.UIThread);
        }

        /// <summary>
        /// The open popups, oldest first.
        /// </summary>
        public ObservableCollection<PopupData> Popups { get; } = new ObservableCollection<PopupData>();

        /// <summary>
        /// Resolves the popup view from the container and opens it.
        /// </summary>
        protected void OnShowPopup(PopupEvents.ResolveInfo resolveInfo)
        {
            var popup = (IHasPopupData)container.Resolve(resolveInfo.ViewType, resolveInfo.Overrides);
            PopupData popupData = popup.PopupData;
            popupData.IsOpen = true;
            popupData.PropertyChanged += OnPopupDataChanged;
            Popups.Add(popupData);
        }

        /// <summary>
        /// A popup whose IsOpen turns false leaves the host.
        /// </summary>
        private void OnPopupDataChanged(object sender, PropertyChangedEventArgs e)
        {
            var popupData = (PopupData)sender;
            if (e.PropertyName != nameof(PopupData.IsOpen) || popupData.IsOpen) return;

            popupData.PropertyChanged -= OnPopupDataChanged;
            if (_syncContext != null && _syncContext != SynchronizationContext.Current)
                _syncContext.Post(_ => Popups.Remove(popupData), null);
            else
                Popups.Remove(popupData);
        }
    }
}
