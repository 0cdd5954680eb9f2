using System.Windows.Controls;
using Elretra.Tools.Popups.ViewModels;

namespace Elretra.Tools.Popups.Views
{
    /// <summary>
    /// Interaction logic for MessageBoxView.xaml
    /// </summary>
    public partial class MessageBoxView : UserControl, IHasPopupData
    {
        public MessageBoxViewModel Vm { get; }

        public PopupData PopupData => Vm.PopupData;

        public MessageBoxView(MessageBoxViewModel vm)
        {
            InitializeComponent();
            DataContext = Vm = vm;
            // The popup host shows this view as the popup's content.
            Vm.PopupData.Content = this;
        }
    }
}
