/*
 * Code-behind for the PriorTransferView user control; the constructor only loads the XAML through
 * InitializeComponent and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using TransferManager.Infrastructure.UiEvents;
using Prism.Events;
using Unity;
using Elretra.Tools.Helpers;
using TransferManager.Transfers.ViewModels;

namespace TransferManager.Transfers.Views
{
    /// <summary>
    /// Interaction logic for PriorTransferView.xaml
    /// </summary>
    public partial class PriorTransferView : UserControl
    {
        public PriorTransferView()
        {
            InitializeComponent();
        }
    }
}
