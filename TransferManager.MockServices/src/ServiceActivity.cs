/*
 * Base class for simulated service activities, each moved from Queued through Working to
 * Completed, Failed or Cancelled on a long-running task. Start launches Run or RunAsync. A finally
 * block then settles the final state from the cancel flag, FailureReason and _bSuccess, and
 * reports the change to the manager. Cancel only flags the work and signals it. The work must poll
 * SimulateDelay or _cancelEvent to stop early. stop cancels and then blocks until the task ends.
 * Info is shared across threads and is changed under lock(Info); the cancel flag and the task
 * handle are guarded by lock(this).
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;

namespace TransferManager.MockServices
{
    public abstract class ServiceActivity
    {
        /// <summary>
        /// Set by Cancel so that subclass work blocked on a wait handle can wake, unlike _bCancel,
        /// which is only seen when polled.
        /// </summary>
        protected ManualResetEvent _cancelEvent = new ManualResetEvent(false);

        public ServiceActivity(ActivityType type, MockPcmoverService manager)
        {
            Manager = manager;
            Info = new ActivityInfo
            {
                Type = type,
                State = ActivityState.Queued,
                Phase = 0,
                FailureReason = 0
            };
        }

        /// <summary>
        /// Holds the unwrapped task; being non-null is what makes a second Start return false until
        /// stop clears it.
        /// </summary>
        protected Task _task;
        /// <summary>
        /// Set in the finally block after OnTaskComplete, so stop returns true only if the task ran
        /// to its end.
        /// </summary>
        protected bool _bDone;
        /// <summary>
        /// Result of Run; it counts only while FailureReason is still zero.
        /// </summary>
        protected bool _bSuccess;
        protected bool _bCancel;
        /// <summary>
        /// Chooses RunAsync over Run; it is never set here, so subclasses decide.
        /// </summary>
        protected bool _bAsync;

        /// <summary> Milliseconds per unit of work of a simulated computer, before the simulator speed divides them. </summary>
        protected const int tmpComputerSpeed = 10;

        protected abstract void Run();

        public ActivityInfo Info { get; }

        /// <summary>
        /// Each read builds a new snapshot stamped with the current UTC time, so a caller should
        /// keep the object it passes rather than read the property twice.
        /// </summary>
        public ProgressInfo Progress
        {
            get
            {
                return new ProgressInfo
                {
                    TimeStampUtc = DateTime.UtcNow,
                    Percentage = Percentage
                };
            }
        }

        internal ushort Percentage { get; set; }

        public MockPcmoverService Manager { get; }

        protected LlTraceSource Ts { get => Manager.Ts; }

        /// <summary>
        /// Under the lock this always overwrites the state with Failed, even if the state was
        /// Cancelling.
        /// </summary>
        protected void TerminateOnFailure(int failureReason, string message)
        {
            lock (Info)
            {
                Info.State = ActivityState.Failed;
                Info.FailureReason = failureReason;
                Info.Message = message;
                Info.EndTimeUtc = DateTime.UtcNow;
            }
        }

        protected void TerminateOnException(Exception ex, [CallerMemberName] string caller = "")
        {
            Ts.TraceException(ex, caller);
            TerminateOnFailure((int)TransferActivityFailureReason.Unexpected, ex.Message);
        }

        public virtual bool Start()
        {
            if (_task != null)
            {
                return false;
            }

            try
            {
                lock (Info)
                {
                    Info.State = ActivityState.Working;
                    Info.StartTimeUtc = DateTime.UtcNow;
                }

                // The async lambda makes StartNew return a task of a task, so it is unwrapped and
                // _task completes when the work ends rather than at the first await inside RunAsync.
                _task = Task.Factory.StartNew(async () => // async anonymous delegate
                {
                    try
                    {
                        // Sent before the cancel check, so monitors see Working even when the work
                        // is skipped because Cancel came first.
                        NotifyActivityInfoChanged(); // assumes Info.State = ActivityState.Working
                        if (!_bCancel)
                        {
                            if (_bAsync)
                            {
                                await RunAsync().ConfigureAwait(false);
                            }
                            else
                            {
                                Run();
                            }
                        }
                    }
                    catch (Exception e) // should not happen
                    {
                        TerminateOnException(e);
                    }
                    finally
                    {
                        // Runs on success, failure, exception or a skipped run alike, so IsDone is
                        // always set and monitors always get a final update.
                        OnTaskComplete();
                        _bDone = true;
                        lock (Info)
                        {
                            // Cancelling becomes Failed with the Cancel reason, whatever Run
                            // reported. A state that is already Failed through
                            // TerminateOnException is left as it is.
                            if (Info.State == ActivityState.Cancelling)
                            {
                                TerminateOnFailure((int)TransferActivityFailureReason.Cancel, "Cancelled");
                            }
                            else if (Info.State == ActivityState.Working)
                            {
                                // For example, FailureReason 0 with _bSuccess true gives
                                // Completed. A subclass that stored any non-zero reason gets
                                // Failed even if it returned true.
                                Info.State = (Info.FailureReason == 0) ?
                                                (_bSuccess ? ActivityState.Completed : ActivityState.Failed) : // should not happen
                                                ActivityState.Failed;
                                Info.EndTimeUtc = DateTime.UtcNow;
                            }
                            Info.IsDone = true;
                        }
                        NotifyActivityInfoChanged();
                    }
                },
                CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default
                ).Unwrap();
                return true;
            }
            catch (Exception e) // should not happen
            {
                Manager.Ts.TraceException(e);
            }
            return false;
        }

        protected virtual void OnTaskComplete()
        {
        }

        protected virtual async Task RunAsync()
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Only a Working activity can move to Cancelling. A Queued one that has not started, or
        /// one that has already finished, is just traced and left alone.
        /// </summary>
        public void Cancel()
        {
            bool bCancel = false;
            lock (Info)
            {
                if (Info.State == ActivityState.Working)
                {
                    Info.State = ActivityState.Cancelling;
                    bCancel = true;
                }
            }
            if (bCancel)
            {
                // Under the same lock that stop uses to take _task, so the flag, the event and
                // OnCancel are all in place before stop detaches the task.
                lock (this)
                {
                    _bCancel = true;
                    Ts.TraceInformation("Setting cancel event");
                    _cancelEvent.Set();
                    OnCancel();
                    Ts.TraceInformation("Done requesting cancel");
                }
            }
            else
            {
                Ts.TraceInformation($"Not cancelling {Info.Type}, state = {Info.State}");
            }
        }

        protected virtual void OnCancel()
        {
        }

        /// <summary>
        /// Cancels, then waits for the task taken under the lock; the returned _bDone can be false
        /// if the task never started.
        /// </summary>
        public bool stop()
        {
            Cancel();
            Task task;
            lock (this)
            {
                task = _task;
                _task = null;
            }
            if (task != null)
            {
                // The exceptions of Run are caught inside the task, so this wait normally just
                // blocks until the finally block has settled Info.
                task.Wait();
                task = null;
            }
            // Called even when there was no task to wait for.
            OnTaskStopped();
            return _bDone;
        }

        protected virtual void OnTaskStopped()
        {
        }

        protected void NotifyActivityInfoChanged()
        {
            Manager.NotifyActivityChanged(this, MonitorChangeType.Updated);
        }

        /// <summary>
        /// Splits duration evenly over 100 steps by integer division. For example, 40000 ms gives
        /// 400 ms per step before SimulatorSpeed divides it, and a duration under 100 gives no
        /// delay at all. It returns false on cancel, leaving Percentage at the last completed step.
        /// </summary>
        protected bool RunProgress(int duration) // about 100 steps
        {
            Percentage = 0;
            for (ushort i = 1; i <= 100; i++)
            {
                if (!SimulateDelay(duration / 100))
                {
                    return false;
                }
                Percentage = i;
                // The snapshot and the progress are taken before the callback is queued, so later
                // phase changes do not alter what the monitors receive.
                ActivityInfo activity = CloneActivity(Info);
                ProgressInfo progress = Progress;
                Manager.CallMonitorCallbacks((cb) =>
                {
                    cb.ActivityProgress(activity, progress);
                }, true);
            }
            return true;
        }

        // simulate delay and return if cancelled
        protected bool SimulateDelay(int ms)
        {
            if (!_bCancel)
            {
                SimulateDelayNoCancel(ms);
            }
            return !_bCancel;
        }

        // simulate delay and return if error or not
        protected void SimulateDelayNoCancel(int ms)
        {
            // Integer division by SimulatorSpeed. For example, 400 ms at speed 4 sleeps 100 ms,
            // and at speed 1000 it sleeps 0 ms.
            Thread.Sleep(ms / Manager.Computer.PcmoverWcf.Config.SimulatorSpeed);
        }

        /// <summary>
        /// Copies only Type, Handle, Phase and State. FailureReason, Message and the times are left
        /// at their defaults in the copy sent to progress callbacks.
        /// </summary>
        protected ActivityInfo CloneActivity(ActivityInfo internalActivity)
        {
            return new ActivityInfo
            {
                Type = internalActivity.Type,
                Handle = internalActivity.Handle,
                Phase = internalActivity.Phase,
                State = internalActivity.State,
            };
        }
    }
}
