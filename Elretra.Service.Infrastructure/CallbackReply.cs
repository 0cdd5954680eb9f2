using System.Threading;

namespace Elretra.Service.Infrastructure
{
  /// <summary>
  /// The answer awaited to one prompt sent through the control callback. The waiter wakes when
  /// the answer comes, and also on <see cref="Refresh"/>, to look again whether it should still
  /// wait (the controller may have gone).
  /// </summary>
  public class CallbackReply
  {
    private readonly AutoResetEvent _changed = new AutoResetEvent(false);

    /// <summary> The controller's answer; null until it comes. </summary>
    public int? Reply { get; private set; }

    /// <summary> Signalled by the answer and by <see cref="Refresh"/>. </summary>
    public WaitHandle Changed => _changed;

    /// <summary> Keeps the controller's answer and wakes the waiter. </summary>
    public void SetReply(int reply)
    {
      Reply = reply;
      _changed.Set();
    }

    /// <summary> Wakes the waiter without an answer. </summary>
    public void Refresh() => _changed.Set();
  }
}
