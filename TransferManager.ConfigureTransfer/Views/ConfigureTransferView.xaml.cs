using System.Windows.Controls;

namespace TransferManager.ConfigureTransfer.Views
{
    /// <summary>
    /// Interaction logic for ConfigureTransferView.xaml; its view model comes by the view-model locator.
    /// </summary>
    public partial class ConfigureTransferView : UserControl
    {
        public ConfigureTransferView()
        {
            InitializeComponent();
        }
    }
}
