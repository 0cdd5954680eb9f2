/*
 * Backs the main window: its menu commands only publish the matching aggregator event for
 * MainPageViewModel to handle. The title starts as the resource window title and is replaced
 * whenever an UpdateTitle event arrives. Every CanOn method returns true, so the commands are
 * never disabled.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;

namespace AzureRelaySetup.ViewModels
{
    public class MainWindowViewModel : BindableBase
    {
        private readonly IEventAggregator eventAggregator;
        private readonly Unity.IUnityContainer container;
        private string _Title;

        public MainWindowViewModel(Unity.IUnityContainer container, IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            this.container = container;
            this.Open = new DelegateCommand(OnOpen, CanOnOpen);
            this.Save = new DelegateCommand(OnSave, CanOnSave);
            this.SaveAs = new DelegateCommand(OnSaveAs, CanOnSaveAs);
            this.Close = new DelegateCommand(OnClose, CanOnClose);
            Title = Properties.Resources.WindowTitle;

            // This subscription lets the page view model change the title after a file is opened
            // or saved, e.g. to the window title plus " - relay.json".
            eventAggregator.GetEvent<PrismEvents.UpdateTitle>().Subscribe(OnUpdateTitle);
        }

        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }

        public DelegateCommand Open { get; private set; }
        private bool CanOnOpen()
        {
            return true;
        }
        private void OnOpen()
        {
            eventAggregator.GetEvent<PrismEvents.Open>().Publish();
        }

        public DelegateCommand Save { get; private set; }
        private bool CanOnSave()
        {
            return true;
        }
        private void OnSave()
        {
            eventAggregator.GetEvent<PrismEvents.Save>().Publish();
        }

        public DelegateCommand SaveAs { get; private set; }
        private bool CanOnSaveAs()
        {
            return true;
        }
        private void OnSaveAs()
        {
            eventAggregator.GetEvent<PrismEvents.SaveAs>().Publish();
        }

        public DelegateCommand Close { get; private set; }
        private bool CanOnClose()
        {
            return true;
        }
        private void OnClose()
        {
            eventAggregator.GetEvent<PrismEvents.Close>().Publish();
        }

        private void OnUpdateTitle(string title)
        {
            Title = title;
        }
    }
}
