// Stand-in for the overlay popup view of the PCmover wizard (WizardModule), which is not rebuilt: the
// view a transfer's tab resolves when the wizard asks for its overlay popup.
using System.Windows.Controls;
using Elretra.Tools.Popups;

namespace WizardModule.Views.Popups
{
    /// <summary> An empty popup. </summary>
    public class OverlayPopup : UserControl, IHasPopupData
    {
        public PopupData PopupData { get; } = new PopupData();
    }
}
