using System;
using System.Security.Principal;
using System.ServiceModel;

using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;

namespace Elretra.Service.Infrastructure
{
  /// <summary>
  /// Lets one client session at a time be the controller, and sends the controller's callbacks
  /// to that session only.
  /// <remarks>
  /// The members that look at the caller must run inside a WCF operation: the calling session is
  /// <c>OperationContext.Current.SessionId</c>. A controller whose channel has faulted or closed
  /// no longer counts: another session may take control, and
  /// <see cref="ValidateControlCallback"/> clears it and reports it once.
  /// </remarks>
  /// </summary>
  public class ControlCallbackManager<T> where T : class
  {
    private readonly object _lock = new object();
    private T _controller;
    private string _controllerSessionId;
    private CallbackState _state;

    protected LlTraceSource Ts { get; set; }

    /// <summary>
    /// Names the control held in logs and faults, for example "PCmoverController".
    /// </summary>
    protected string ControllerName { get; set; } = "Controller";

    /// <summary>
    /// True when the calling session holds control through a live channel.
    /// </summary>
    public bool IsController
    {
      get
      {
        var sessionId = OperationContext.Current?.SessionId;
        lock (_lock)
        {
          return sessionId != null && sessionId == _controllerSessionId && IsAlive(_controller);
        }
      }
    }

    /// <summary>
    /// Makes the calling session the controller, with <paramref name="callback"/> as its channel;
    /// false when another session with a live channel already controls. The identities only name
    /// the new controller in the log.
    /// </summary>
    public bool SetController(T callback, IIdentity primaryIdentity, WindowsIdentity windowsIdentity, CallbackState state)
    {
      var sessionId = OperationContext.Current?.SessionId;
      var user = primaryIdentity?.Name ?? windowsIdentity?.Name;
      if (sessionId == null || callback == null)
      {
        Ts?.TraceCaller($"{ControllerName}: refused, no session or no callback");
        return false;
      }
      lock (_lock)
      {
        if (_controller != null && _controllerSessionId != sessionId && IsAlive(_controller))
        {
          Ts?.TraceCaller($"{ControllerName}: refused session {sessionId} ({user}), session {_controllerSessionId} controls");
          return false;
        }
        _controller = callback;
        _controllerSessionId = sessionId;
        _state = state;
      }
      Ts?.TraceCaller($"{ControllerName}: session {sessionId} ({user}) controls, callbacks {state}");
      return true;
    }

    /// <summary>
    /// Changes the level of the controller's callbacks; Off keeps control but sends nothing.
    /// Ignored when the calling session is not the controller.
    /// </summary>
    public void ConfigureControlCallbacks(CallbackState state)
    {
      var sessionId = OperationContext.Current?.SessionId;
      lock (_lock)
      {
        if (_controller == null || sessionId != _controllerSessionId)
        {
          Ts?.TraceCaller($"{ControllerName}: session {sessionId} is not the controller");
          return;
        }
        _state = state;
      }
      Ts?.TraceCaller($"{ControllerName}: callbacks {state}");
    }

    /// <summary>
    /// Ends control, whichever session holds it; callers check <see cref="IsController"/> first
    /// when only the controller may release it.
    /// </summary>
    public void StopBeingController()
    {
      string sessionId;
      lock (_lock)
      {
        sessionId = _controllerSessionId;
        Clear();
      }
      Ts?.TraceCaller($"{ControllerName}: session {sessionId} no longer controls");
    }

    /// <summary>
    /// Throws a <see cref="FaultException"/> naming <paramref name="caller"/> unless the calling
    /// session is the controller.
    /// </summary>
    public void VerifyControl(string caller)
    {
      if (!IsController)
      {
        Ts?.TraceCaller($"{ControllerName}: {caller} refused, the calling session is not the controller");
        throw new FaultException($"{caller} requires the calling session to be the {ControllerName}");
      }
    }

    /// <summary>
    /// False only when a controller is registered and its channel has faulted or closed; that
    /// controller is then removed.
    /// </summary>
    public bool ValidateControlCallback()
    {
      string sessionId;
      lock (_lock)
      {
        if (_controller == null || IsAlive(_controller))
        {
          return true;
        }
        sessionId = _controllerSessionId;
        Clear();
      }
      Ts?.TraceCaller($"{ControllerName}: the channel of session {sessionId} is gone, control ends");
      return false;
    }

    /// <summary>
    /// Calls <paramref name="action"/> on the controller's callback, on the calling thread, when
    /// there is a controller whose callbacks are not Off. A channel that fails to carry the call
    /// is aborted, which ends its control.
    /// </summary>
    public void CallControlCallback(Action<T> action)
    {
      T controller;
      lock (_lock)
      {
        if (_controller == null || _state == CallbackState.Off || !IsAlive(_controller))
        {
          return;
        }
        controller = _controller;
      }
      try
      {
        action(controller);
      }
      catch (Exception e)
      {
        Ts?.TraceException(e);
        if (controller is ICommunicationObject channel
            && (e is CommunicationException && !(e is FaultException) || e is TimeoutException || e is ObjectDisposedException))
        {
          Ts?.TraceCaller($"{ControllerName}: the controller's channel failed, control ends");
          channel.Abort();
        }
      }
    }

    private static bool IsAlive(T callback) =>
      !(callback is ICommunicationObject channel) || MonitorCallback<T>.IsOpen(channel);

    private void Clear()
    {
      _controller = null;
      _controllerSessionId = null;
      _state = CallbackState.Off;
    }
  }
}
