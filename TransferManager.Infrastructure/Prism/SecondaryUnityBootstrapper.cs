using Prism.Unity;

namespace TransferManager.Infrastructure.Prism
{
    /// <summary>
    /// Starts a nested Prism UI, a transfer session, on a container of its own: the bootstrapper's
    /// steps, but the program's service locator and view-model factory stay as they are, and the
    /// program's main window is not touched.
    /// </summary>
    public abstract class SecondaryUnityBootstrapper : UnityBootstrapper
    {
        protected override void ConfigureServiceLocator()
        {
        }

        protected override void ConfigureViewModelLocator()
        {
        }
    }
}
