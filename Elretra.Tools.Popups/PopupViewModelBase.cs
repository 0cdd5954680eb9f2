using Prism.Mvvm;

namespace Elretra.Tools.Popups
{
    /// <summary>
    /// Base of a popup view's view model; the view hands out its <see cref="PopupData"/>.
    /// </summary>
    public class PopupViewModelBase : BindableBase
    {
        public PopupData PopupData { get; } = new PopupData();
    }
}
