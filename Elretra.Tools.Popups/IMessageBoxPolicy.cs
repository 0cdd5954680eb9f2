namespace Elretra.Tools.Popups
{
    /// <summary>
    /// Registered in the container by each program; lets tests answer every message box with its default
    /// result instead of showing it.
    /// </summary>
    public interface IMessageBoxPolicy
    {
        bool SuppressMessageBoxes { get; }
    }
}
