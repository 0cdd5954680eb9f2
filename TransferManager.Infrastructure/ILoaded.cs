using System.Windows.Controls;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// A view model told when its view has loaded.
    /// </summary>
    public interface ILoaded
    {
        void OnLoaded(UserControl view);
    }
}
