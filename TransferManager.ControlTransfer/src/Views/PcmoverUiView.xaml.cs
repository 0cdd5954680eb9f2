using System;
using Unity;
using TransferManager.ControlTransfer.ViewModels;
using TransferManager.PcmMonitors.Computers;

namespace TransferManager.ControlTransfer.Views
{

    /// <summary>
    ///     Interaction logic for PcmoverUiView.xaml
    /// </summary>
    public partial class PcmoverUiView
    {
        public PcmoverUiViewModel Vm { get; }


        /// <summary>
        ///     This constructor is for design only, do not use.
        /// </summary>
        [Obsolete("For Design only")]
        public PcmoverUiView()
        {
            InitializeComponent();
            // Vm is null here unless the XAML sets a PcmoverUiViewModel as DataContext; the empty
            // XAML sets none.
            Vm = DataContext as PcmoverUiViewModel;
        }
        /// <summary>
        /// Builds its own view model from both containers and the monitor, and binds it as
        /// DataContext so the view never depends on XAML setting one.
        /// </summary>
        public PcmoverUiView(IUnityContainer originalContainer, IUnityContainer container, PcmMonitor mon)
        {

            InitializeComponent();
            Vm = new PcmoverUiViewModel(originalContainer, container, mon);
            DataContext = Vm;
        }
    }
}
