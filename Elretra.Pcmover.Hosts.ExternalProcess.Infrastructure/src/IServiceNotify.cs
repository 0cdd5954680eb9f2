/*
 * Callbacks the load manager raises on engine start, stop and uninstall.
 */
namespace Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure
{
    public interface IServiceNotify
    {
        void OnServiceStarted();

        void OnServiceStopped();

        void OnLoaderUninstalled();
    }
}
