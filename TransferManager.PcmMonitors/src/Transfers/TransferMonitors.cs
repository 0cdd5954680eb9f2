using System;
using System.Linq;
using Prism.Mvvm;
using Elretra.Pcmover.ClientEngine;
using TransferManager.PcmMonitors.Computers;

namespace TransferManager.PcmMonitors.Transfers
{
    /// <summary>
    /// Represents one or two machines doing Transfer stuff
    /// </summary>
    public class TransferMonitors : BindableBase
    {
        #region Fields and PubProps
        /// <summary>
        /// Flags lets WhichMachine OR Old and New together into Both.
        /// </summary>
        [Flags]
        public enum Which
        {
            /// <summary>
            /// Like click outside list of things...
            /// </summary>
            Neither = 0,
            /// <summary>
            /// Just the old machine
            /// </summary>
            Old = 0x01,
            /// <summary>
            /// Just the new machine
            /// </summary>
            New = 0x02,
            /// <summary>
            /// Click on 1:1 web
            /// </summary>
            Both = Old | New
        }

        private PcmMonitor _oldMachine = null;
        private PcmMonitor _newMachine = null;
        /// <summary>
        /// The first machine of a TransferTrio
        /// </summary>
        public PcmMonitor OldMachine
        {
            get { return _oldMachine; }
            protected set
            {
                if (SetProperty(ref _oldMachine, value, nameof(OldMachine)))
                {
                    // The derived properties have no backing fields, so bindings only refresh when
                    // every machine change raises them here.
                    RaiseMachinePropertyChanged();
                }
            }
        }

        /// <summary>
        /// the second machine of a TransferTrio
        /// </summary>
        public PcmMonitor NewMachine
        {
            get { return _newMachine; }
            protected set
            {
                if (SetProperty(ref _newMachine, value, nameof(NewMachine)))
                {
                    RaiseMachinePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Raise all the crazy property changed around here
        /// </summary>
        private void RaiseMachinePropertyChanged()
        {
            RaisePropertyChanged(nameof(OnlyMachine));
            RaisePropertyChanged(nameof(Master));
            RaisePropertyChanged(nameof(HasAny));
            RaisePropertyChanged(nameof(HasOnlyOne));
            RaisePropertyChanged(nameof(HasTwo));
            RaisePropertyChanged(nameof(Title));
        }
        /// <summary>
        /// If the TT is on only machine, this gets or sets it, else...
        /// Setting it sets the NewMachine and clears the Old machine
        /// No reason to set that. Use Change to change both at once.
        /// </summary>
        public PcmMonitor OnlyMachine
        {
            get { return NewMachine ?? OldMachine; }
            set
            {
                // New is set before Old is cleared, so each setter raises its own change events
                // and listeners see two updates. The getter prefers New, so the value it returns
                // is already right after the first one.
                NewMachine = value;
                OldMachine = null;
            }
        }
        /// <summary>
        /// Get the master machine if this timer has two machines, else just the only machine 
        /// </summary>
        public PcmMonitor Master
        {
            get { return NewMachine ?? OldMachine; }
        }

        /// <summary>
        /// Either 1 or 2 machines are here
        /// </summary>
        public bool HasAny { get { return OldMachine != null || NewMachine != null; } }

        /// <summary>
        /// Specifically only one machine
        /// Having no machines is False
        /// </summary>
        public bool HasOnlyOne { get { return (OldMachine == null || NewMachine == null) && HasAny; } }
        /// <summary>
        /// True if there are two machines
        /// </summary>
        public bool HasTwo { get { return OldMachine != null && NewMachine != null; } }

        public string Title
        {
            get
            {
                if (!HasAny) return Properties.Resources.NoMachines;
                // HasOnlyOne guarantees OnlyMachine is not null here. The two-machine branch runs
                // only when both slots are filled.
                if (HasOnlyOne) return string.Format(Properties.Resources.Only, OnlyMachine.DisplayName);
                else return string.Format(Properties.Resources.TwoPCs, OldMachine.DisplayName, NewMachine.DisplayName);
            }
        }
        #endregion //Fields and Properties

        #region Init...
        /// <summary>
        /// Make one
        /// </summary>
        public TransferMonitors(PcmMonitor onlyMachine)
        {
            OnlyMachine = onlyMachine;
        }

        /// <summary>
        /// Make one
        /// </summary>
        public TransferMonitors(PcmMonitor oldMachine, PcmMonitor newMachine)
        {
            OldMachine = oldMachine;
            NewMachine = newMachine;
        }

        /// <summary>
        /// The new instance holds the same monitor references as other; nothing is copied.
        /// </summary>
        public TransferMonitors(TransferMonitors other) : this(other.OldMachine, other.NewMachine) { }

        /// <summary>
        /// Do these two have the same machines?
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool SameMachines(TransferMonitors other)
        {
            // The comparison is by reference and position, so swapped old and new machines do not
            // count as the same.
            return OldMachine == other.OldMachine && NewMachine == other.NewMachine;
        }

        /// <summary>
        /// Get the other machine, 
        /// </summary>
        /// <param name="mon"></param>
        /// <returns></returns>
        public PcmMonitor OtherMachine(PcmMonitor mon)
        {
            // If mon matches neither slot, this returns OldMachine. A null mon with an empty Old
            // slot returns NewMachine.
            if (OldMachine != mon) return OldMachine;
            return NewMachine;
        }

        /// <summary>
        /// Does the Tm have the Mon
        /// </summary>
        /// <param name="mon"></param>
        /// <returns></returns>
        public bool HasMachine(PcmMonitor mon)
        {
            return OldMachine == mon || NewMachine == mon;
        }

        /// <summary>
        /// Find which machine is the one we passed in
        /// </summary>
        /// <param name="mon"></param>
        /// <returns></returns>
        public Which WhichMachine(PcmMonitor mon)
        {
            Which ret = Which.Neither;
            // A null mon matches any empty slot. The same monitor in both slots gives Both.
            if (mon == OldMachine) ret |= Which.Old;
            if (mon == NewMachine) ret |= Which.New;
            return ret;
        }

        public override string ToString()
        {
            return Title;
        }

        /// <summary>
        /// Remove the machine from the tm
        /// </summary>
        /// <param name="mon"></param>
        public virtual void Remove(PcmMonitor mon)
        {
            // Both slots are checked, so a monitor held in both is cleared from both, with one
            // round of notifications per slot.
            if (OldMachine == mon) OldMachine = null;
            if (NewMachine == mon) NewMachine = null;
        }

        /// <summary>
        /// Change this one to this other one
        /// </summary>
        /// <param name="tms"></param>
        public virtual void Change(TransferMonitors tms)
        {
            OldMachine = tms.OldMachine;
            NewMachine = tms.NewMachine;
        }

        #endregion //Inits and Finalization

        #region Methods

        /// <summary>
        /// True only when exactly one side is at the target step. For example, Old at Transferring
        /// and New at Preparing with target Transferring gives true, and both at Transferring gives
        /// false.
        /// </summary>
        private bool OneIsOnStepButOtherIsnt(PcmoverServiceAnalysis oldAn, PcmoverServiceAnalysis newAn, PcmoverTransferState.TransferStep targetStep)
        {
            return (oldAn.Step == targetStep || newAn.Step == targetStep) && oldAn.Step != newAn.Step;
        }
        
        /// <summary>
        /// Determine if the machines in this TM are compatible with one another.
        /// </summary>
        /// <returns></returns>
        public bool AreCompatible()
        {
            var oldAn = OldMachine?.Analysis;
            var newAn = NewMachine?.Analysis;
            // Both machines need an analysis; one missing slot or one machine without an analysis
            // always gives false.
            if (oldAn == null || newAn == null) return false;
            // A shared TransferId settles it first, so two machines already in the same transfer
            // pair up whatever their roles or recorded partner names.
            if (oldAn.TransferId == newAn.TransferId) return true;
            // Past this point the old machine must not already be receiving and the new one must
            // not already be sending, or the roles would clash.
            if (oldAn.Role == PcmoverTransferState.TransferRole.Receive) return false;
            if (newAn.Role == PcmoverTransferState.TransferRole.Transfer) return false;
            // A null partner name means this side has not recorded a partner yet, so any name is
            // accepted. Names are compared ignoring case, so "PC1" matches "pc1".
            if (oldAn.OtherComputerMachineName != null && string.Compare(oldAn.OtherComputerMachineName, NewMachine.MachineName, true) != 0) return false;
            if (newAn.OtherComputerMachineName != null && string.Compare(newAn.OtherComputerMachineName, OldMachine.MachineName, true) != 0) return false;
            return true;
        }
        #endregion //Methods
    }
}
