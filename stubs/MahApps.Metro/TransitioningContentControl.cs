// Stand-in for MahApps.Metro, which no registry serves: only the control the relay setup tool's window
// uses, without the transition animation.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary> A content control; it shows new content at once, with no transition. </summary>
    public class TransitioningContentControl : ContentControl
    {
    }
}
