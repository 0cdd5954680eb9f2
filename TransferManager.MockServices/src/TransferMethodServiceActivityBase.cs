/*
 * Common base for activities that use a transfer method to reach a listening activity on another
 * simulated computer. Connect resolves the target computer by name and stores its TransferListen
 * activity in _listenActivity. The progress helpers then advance this activity and that listener
 * together, reporting each step to both services' monitors.
 */
using System;
using System.Linq;
using Elretra.Pcmover.Contracts;

namespace TransferManager.MockServices
{
    public abstract class TransferMethodServiceActivityBase : ServiceActivity, ITransferMethodActivity
    {
        public ServiceTransferMethodData ActivityServiceTransferMethod { get; }
        protected ListenServiceActivity _listenActivity;

        public TransferMethodServiceActivityBase(ActivityType type, MockPcmoverService manager, ServiceTransferMethodData stm)
            : base(type, manager)
        {
            ActivityServiceTransferMethod = stm;
        }

        /// <summary>
        /// Fails when cancelled, when the method is not a network one, when no simulated computer
        /// has a NetName matching Target (compared without regard to case), or when that computer
        /// has no ListenServiceActivity of type TransferListen. Clearing _listenActivity first
        /// means that every such failure leaves it null.
        /// </summary>
        protected bool Connect()
        {
            _listenActivity = null; // in case of cancel
            if (!_bCancel)
            {
                if (ActivityServiceTransferMethod is ServiceNetworkTransferMethodData networkMethod) // Network (to use PcmoverService.Connect())
                {
                    string otherMachineName = networkMethod.NetworkTransferMethod.Target;
                    MockComputer otherComputer = Manager.Computer.PcmoverWcf.Computers.FirstOrDefault(
                        c => string.Compare(c.ThisMachine.NetName, otherMachineName, true) == 0);
                    if (otherComputer == null)
                    {
                        return false;
                    }
                    _listenActivity = 
                        otherComputer.PcmoverService.FindActivity(ActivityType.TransferListen) as ListenServiceActivity;
                }
            }
            return _listenActivity != null;
        }

        /// <summary>
        /// Requires a successful Connect, because it passes _listenActivity on as the other
        /// activity.
        /// </summary>
        protected bool RunProgressWithListenActivity(int duration) // about 100 steps
        {
            return RunProgressTwoActivities(duration, _listenActivity);
        }

        /// <summary>
        /// Both percentages move in lockstep through 100 steps, but only this activity's cancel
        /// flag is polled. Each step reports to this manager's monitors and also to the other
        /// activity's manager, which may belong to a different simulated computer.
        /// </summary>
        protected bool RunProgressTwoActivities(int duration, ServiceActivity otherActivity) // about 100 steps
        {
            Percentage = 0;
            otherActivity.Percentage = 0;
            for (ushort i = 1; i <= 100; i++)
            {
                if (!SimulateDelay(duration / 100))
                {
                    return false;
                }
                Percentage = i;
                otherActivity.Percentage = i;
                ActivityInfo myInfo = CloneActivity(Info);
                ProgressInfo myProgress = Progress;
                Manager.CallMonitorCallbacks((cb) =>
                {
                    cb.ActivityProgress(myInfo, myProgress);
                }, true);
                ActivityInfo otherInfo = CloneActivity(otherActivity.Info);
                ProgressInfo otherProgress = otherActivity.Progress;
                otherActivity.Manager.CallMonitorCallbacks((cb) =>
                {
                    cb.ActivityProgress(otherInfo, otherProgress);
                }, true);
            }
            return true;
        }
    }
}
