using Prism.Events;
using Prism.Mvvm;
using TransferManager.PcmMonitors.Computers;
using Unity;
using static TransferManager.PcmMonitors.PcmMonitorEvents;

namespace TransferManager.PcmDetail.ViewModels
{
    /// <summary>
    /// The computer that PcmMonitorSelected names last, as a PcmMonitorViewModel: its name, state,
    /// machines and tasks, and activities.
    /// </summary>
    public class PcmDetailViewModel : BindableBase
    {
        private readonly IUnityContainer _container;
        private readonly IEventAggregator _eventAggregator;
        private PcmMonitorViewModel _computer;

        public PcmDetailViewModel(IUnityContainer container, IEventAggregator eventAggregator)
        {
            _container = container;
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<PcmMonitorSelected>().Subscribe(OnPcmMonitorSelected, ThreadOption.UIThread);
        }

        public PcmMonitorViewModel Computer
        {
            get => _computer;
            private set => SetProperty(ref _computer, value);
        }

        /// <summary> The view model of the computer shown before is disposed, which unhooks it from its monitor. </summary>
        private void OnPcmMonitorSelected(PcmMonitor monitor)
        {
            var old = Computer;
            Computer = new PcmMonitorViewModel(monitor, _container, _eventAggregator);
            old?.Dispose();
        }
    }
}
