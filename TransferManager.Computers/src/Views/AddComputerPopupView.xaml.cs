/*
 * Hosts the add-computer popup: resolves an AddComputerPopupViewModel from the container, binds it
 * as DataContext, and sets this control as the popup content.
 */
using Elretra.Tools.Popups;
using Unity;
using System.Windows;
using System.Windows.Controls;
using TransferManager.Computers.ViewModels;

namespace TransferManager.Computers.Views
{
    /// <summary>
    /// Interaction logic for AddComputerPopupView.xaml
    /// </summary>
    public partial class AddComputerPopupView : UserControl, IHasPopupData
    {
        public AddComputerPopupViewModel Vm { get; }

        /// <summary>
        /// Exposes the view model's popup settings through IHasPopupData.
        /// </summary>
        public PopupData PopupData => Vm.PopupData;

        public AddComputerPopupView(IUnityContainer container)
        {
            InitializeComponent();
            Vm = container.Resolve<AddComputerPopupViewModel>();
            DataContext = Vm;
            Vm.PopupData.Content = this;
        }
    }
}
