// Stand-in for the views of the PCmover wizard (WizardModule), which is not rebuilt: what a transfer's
// tab shows in their place.
using System.Windows.Controls;

namespace WizardModule.Views
{
    /// <summary> A placeholder that shows the address of the PCmover service the wizard drives. </summary>
    internal class WizardView : UserControl
    {
        public WizardView(WizardParameters p)
        {
            Content = new TextBlock { Text = p.PcmoverServiceAddress?.Uri.ToString() };
        }
    }
}
