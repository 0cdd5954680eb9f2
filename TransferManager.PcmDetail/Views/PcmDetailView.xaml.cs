using System.Windows.Controls;

namespace TransferManager.PcmDetail.Views
{
    /// <summary>
    /// Interaction logic for PcmDetailView.xaml; its view model comes by the view-model locator.
    /// </summary>
    public partial class PcmDetailView : UserControl
    {
        public PcmDetailView()
        {
            InitializeComponent();
        }
    }
}
