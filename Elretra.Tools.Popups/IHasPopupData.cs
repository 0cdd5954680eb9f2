namespace Elretra.Tools.Popups
{
    /// <summary>
    /// A popup view: what <see cref="PopupEvents.ShowPopup"/> resolves from the container.
    /// </summary>
    public interface IHasPopupData
    {
        PopupData PopupData { get; }
    }
}
