/*
 * Callbacks from the load manager to its window about service start, stop and uninstall.
 */
namespace Elretra.Pcmover.Hosts.RemotePcmoverLoader
{
    public interface IServiceNotify
    {
        void OnServiceStarted();
        void OnServiceStopped();
        void OnLoaderUninstalled();
    }
}
