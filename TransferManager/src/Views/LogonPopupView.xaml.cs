/*
 * Hosts the logon popup view: it resolves its view model from the container, uses it as the
 * DataContext and sets itself as the popup's content, exposing the view model's PopupData through
 * IHasPopupData.
 */
using Elretra.Tools.Helpers;
using Elretra.Tools.Popups;
using TransferManager.ViewModels;
using Unity;
using System.Windows.Controls;

namespace TransferManager.Views
{
    /// <summary>
    /// Interaction logic for LogonPopupView.xaml
    /// </summary>
    public partial class LogonPopupView : UserControl, IHasPopupData
    {
        public LogonPopupViewModel Vm { get; }

        public PopupData PopupData => Vm.PopupData;

        public LogonPopupView(IUnityContainer container)
        {
            InitializeComponent();
            DataContext = Vm = container.Resolve<LogonPopupViewModel>();
            Vm.PopupData.Content = this;
        }
    }
}
