using System;
using System.ServiceModel;
using System.Threading.Tasks;

using Elretra.Service.Contracts;

namespace Elretra.Service.Infrastructure
{
  /// <summary>
  /// One session's monitor callback in a <see cref="MonitorCallbackManager{T}"/>, with the level
  /// the session asked for.
  /// <remarks>
  /// Events to one callback are sent one after another on the thread pool, in the order they
  /// were posted, so a slow client delays only itself.
  /// </remarks>
  /// </summary>
  public class MonitorCallback<T>
  {
    private readonly object _sendLock = new object();
    private Task _lastSend = Task.CompletedTask;
    private Send _queuedProgress;
    private volatile bool _dropped;

    internal MonitorCallback(string sessionId, T callback, CallbackState state)
    {
      SessionId = sessionId;
      Callback = callback;
      State = state;
    }

    /// <summary>
    /// The level of callbacks the session asked for.
    /// </summary>
    public CallbackState State { get; internal set; }

    internal string SessionId { get; }

    internal T Callback { get; }

    /// <summary>
    /// False once the callback's channel has faulted or closed; an in-process callback is always
    /// alive.
    /// </summary>
    internal bool IsAlive => !(Callback is ICommunicationObject channel) || IsOpen(channel);

    internal static bool IsOpen(ICommunicationObject channel)
    {
      var state = channel.State;
      return state != CommunicationState.Faulted && state != CommunicationState.Closing && state != CommunicationState.Closed;
    }

    /// <summary>
    /// Stops the sends still queued for this callback.
    /// </summary>
    internal void Drop() => _dropped = true;

    /// <summary>
    /// Queues <paramref name="action"/> behind this callback's earlier events. A progress event
    /// replaces a progress event still waiting at the end of the queue, so a slow client gets the
    /// latest progress rather than a growing queue of it. <paramref name="failed"/> is told of an
    /// exception thrown by the call.
    /// </summary>
    internal void Post(Action<T> action, bool isProgress, Action<MonitorCallback<T>, Exception> failed)
    {
      lock (_sendLock)
      {
        if (_dropped)
        {
          return;
        }
        if (isProgress && _queuedProgress != null)
        {
          _queuedProgress.Action = action;
          return;
        }
        var send = new Send { Action = action };
        _queuedProgress = isProgress ? send : null;
        _lastSend = _lastSend.ContinueWith(_ => Run(send, failed), TaskScheduler.Default);
      }
    }

    private void Run(Send send, Action<MonitorCallback<T>, Exception> failed)
    {
      Action<T> action;
      lock (_sendLock)
      {
        if (_queuedProgress == send)
        {
          _queuedProgress = null;
        }
        action = send.Action;
      }
      try
      {
        if (!_dropped)
        {
          action(Callback);
        }
      }
      catch (Exception e)
      {
        failed(this, e);
      }
    }

    /// <summary> One queued event; a later progress event may replace its action until it starts. </summary>
    private sealed class Send
    {
      public Action<T> Action;
    }
  }
}
