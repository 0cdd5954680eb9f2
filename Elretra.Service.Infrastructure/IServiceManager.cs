using System.Collections;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;

namespace Elretra.Service.Infrastructure
{
  /// <summary>
  /// The plug-in contract of the engine host process: the first exported class of a service
  /// assembly that implements it is created with its public parameterless constructor, given the
  /// settings below and asked for its service host.
  /// </summary>
  public interface IServiceManager
  {
    /// <summary>
    /// The appSettings key that switches the plug-in's log on or off.
    /// </summary>
    string EnabledSettingName { set; }

    /// <summary>
    /// Shared with the host process; the plug-in sets it when it wants the process to end.
    /// </summary>
    ManualResetEvent ExitEvent { set; }

    /// <summary>
    /// The user who asked for the process to start, or null; the plug-in may impersonate it.
    /// </summary>
    WindowsIdentity InvokerIdentity { set; }

    /// <summary>
    /// The environment variables of the host process, as the invoker's environment.
    /// </summary>
    IDictionary InvokerEnvironment { set; }

    /// <summary>
    /// Creates and opens the plug-in's service host; null when it could not.
    /// </summary>
    ServiceHost CreateServiceHost();

    /// <summary>
    /// Called once when the host process stops the service.
    /// </summary>
    void OnStop();
  }
}
