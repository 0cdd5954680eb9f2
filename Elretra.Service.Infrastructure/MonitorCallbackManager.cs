using System;
using System.Collections.Generic;
using System.ServiceModel;

using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;

namespace Elretra.Service.Infrastructure
{
  /// <summary>
  /// Keeps one monitor callback per client session, with the level the session asked for, and
  /// sends events to all of them.
  /// <remarks>
  /// Every registered callback wants every event: a session that wants none is removed. Events
  /// are sent on the thread pool, in order for each callback, and <see cref="Call"/> returns at
  /// once.
  /// </remarks>
  /// </summary>
  public class MonitorCallbackManager<T>
  {
    public MonitorCallbackManager(LlTraceSource ts)
    {
      Ts = ts;
    }

    protected LlTraceSource Ts { get; }

    /// <summary>
    /// The registered callbacks; lock it while reading or changing it.
    /// </summary>
    protected List<MonitorCallback<T>> MonitorCallbacks { get; } = new List<MonitorCallback<T>>();

    /// <summary>
    /// Registers <paramref name="callback"/> for <paramref name="sessionId"/> at
    /// <paramref name="state"/>, or changes the session's level; Off removes the session.
    /// </summary>
    public void Configure(CallbackState state, string sessionId, T callback)
    {
      lock (MonitorCallbacks)
      {
        RemoveDead();

        var index = MonitorCallbacks.FindIndex(cb => cb.SessionId == sessionId);
        var existing = index < 0 ? null : MonitorCallbacks[index];

        if (state == CallbackState.Off)
        {
          if (existing != null)
          {
            existing.Drop();
            MonitorCallbacks.RemoveAt(index);
          }
        }
        else if (existing != null && ReferenceEquals(existing.Callback, callback))
        {
          existing.State = state;
        }
        else
        {
          // A new callback object for the session starts with an empty queue.
          existing?.Drop();
          var entry = new MonitorCallback<T>(sessionId, callback, state);
          if (index < 0)
          {
            MonitorCallbacks.Add(entry);
          }
          else
          {
            MonitorCallbacks[index] = entry;
          }
        }
        Ts?.TraceCaller($"{state} for session {sessionId}, {MonitorCallbacks.Count} registered");
      }
    }

    /// <summary>
    /// Sends <paramref name="action"/> to every registered callback without waiting for the
    /// clients. Mark the frequent progress events with <paramref name="isProgress"/>: for a client
    /// still busy with earlier events, a newer progress event replaces one not yet sent.
    /// </summary>
    public void Call(Action<T> action, bool isProgress = false)
    {
      MonitorCallback<T>[] targets;
      lock (MonitorCallbacks)
      {
        RemoveDead();
        targets = MonitorCallbacks.ToArray();
      }
      foreach (var cb in targets)
      {
        cb.Post(action, isProgress, OnCallFailed);
      }
    }

    /// <summary>
    /// A channel that fails to carry a call is dropped; a fault the client returned, or an
    /// exception from an in-process callback, is only logged.
    /// </summary>
    private void OnCallFailed(MonitorCallback<T> cb, Exception e)
    {
      if (cb.Callback is ICommunicationObject
          && (e is CommunicationException && !(e is FaultException) || e is TimeoutException || e is ObjectDisposedException))
      {
        Ts?.TraceCaller($"Dropping the callback of session {cb.SessionId}: {e.GetType().Name}: {e.Message}");
        lock (MonitorCallbacks)
        {
          cb.Drop();
          MonitorCallbacks.Remove(cb);
        }
        return;
      }
      Ts?.TraceException(e);
    }

    /// <summary>
    /// Removes the callbacks whose channel has faulted or closed; the caller holds the lock.
    /// </summary>
    private void RemoveDead()
    {
      MonitorCallbacks.RemoveAll(cb =>
      {
        if (cb.IsAlive)
        {
          return false;
        }
        Ts?.TraceCaller($"Dropping the closed callback of session {cb.SessionId}");
        cb.Drop();
        return true;
      });
    }
  }
}
