/*
 * Wraps an activity record and an optional progress record as bindable display properties:
 * localized type, state and phase text, local-time strings and formatted progress values. Callers
 * replace whole records through the two internal setters. Each setter compares the old record with
 * the new one field by field and raises change notifications only for display properties whose
 * source fields differ. It raises the whole group when a record appears, disappears or changes
 * activity type. Replacing Info always clears Progress first, so a new activity record never shows
 * progress left over from an earlier update.
 */
using Prism.Mvvm;

using Resources = TransferManager.PcmMonitors.Properties.Resources;
using System.Windows;
using Elretra.Pcmover.Contracts;
using System;

namespace TransferManager.PcmMonitors.Computers
{
    /// <summary>
    /// ActivityInfo extension: adaptation to UI (a new class because ActivityInfo object is re-created by WCF service with every status update).
    /// </summary>
    public class ActivityModel : BindableBase
    {
        /// <summary>
        /// Backing record; the setter below diffs the previous instance against the incoming one to
        /// decide which notifications to raise.
        /// </summary>
        private ActivityInfo _info;

        public ActivityInfo Info
        {
            get
            {
                return _info;
            }
            internal set
            {
                // Clearing goes through the Progress setter, so if progress was present its
                // display properties and ProgressVisibility are notified as emptied before any
                // activity notifications.
                Progress = null;

                // Going from no record to a record, or from a record to none, changes every
                // activity display property at once, so all are raised; null to null raises
                // nothing.
                if (_info == null)
                {
                    _info = value;
                    if (value != null)
                    {
                        RaiseActivityPropertiesChanged();
                    }
                    return;
                }
                else if (value == null)
                {
                    _info = value;
                    RaiseActivityPropertiesChanged();
                    return;
                }

                // From here both the old and the new record are non-null and are compared field by
                // field.
                var oldvalue = _info;
                _info = value;

                // Type is identical for all ActivityInfo instances for the same activity
                if (oldvalue.Type != Info.Type)
                {
                    // A different type means a different activity, so every display property is
                    // refreshed instead of being diffed.
                    RaiseActivityPropertiesChanged();
                    return;
                }

                // Status depends on both State and Phase, so it is raised when either differs.
                // Example: State stays ActiveState while Phase changes, which raises Status and
                // Phase but not State.
                if ((oldvalue.State != _info.State) || (oldvalue.Phase != _info.Phase))
                {
                    RaisePropertyChanged("Status");
                    if (oldvalue.State != _info.State) { RaisePropertyChanged("State"); }
                    if (oldvalue.Phase != _info.Phase) { RaisePropertyChanged("Phase"); }
                }
                // Times are compared in UTC; the display strings convert to local time only when
                // read.
                if (oldvalue.StartTimeUtc != _info.StartTimeUtc) { RaisePropertyChanged("StartTime"); }
                if (oldvalue.EndTimeUtc != _info.EndTimeUtc) { RaisePropertyChanged("EndTime"); }
            }
        }

        /// <summary>
        /// Without a record Type and Phase read as empty strings while State, Status and the time
        /// strings read as null.
        /// </summary>
        public string Type { get { return Info != null ? TypeEnumToString(Info.Type) : ""; } }
        public string State { get { return Info != null ? StateEnumToString(Info.State) : null; } }
        /// <summary>
        /// Display text comes from PhaseString, while the setter detects phase changes through the
        /// Phase field.
        /// </summary>
        public string Phase { get { return Info != null ? PhaseStringToLocalizedString(Info.PhaseString) : ""; } }
        /// <summary>
        /// While the activity is active the status shows its current phase; in any other state it
        /// shows the state text, so a finished successful activity reads as the success text.
        /// </summary>
        public string Status { get { return Info != null ? (Info.State == ActivityState.ActiveState ? PhaseStringToLocalizedString(Info.PhaseString) : StateEnumToString(Info.State)) : null; } }
        public string StartTime { get { return Info?.StartTimeUtc.ToLocalTime().ToString(); } }
        /// <summary>
        /// End time is shown only once the activity reports IsDone, whatever EndTimeUtc holds
        /// before that.
        /// </summary>
        public string EndTime { get { return (Info != null && Info.IsDone) ? Info.EndTimeUtc.ToLocalTime().ToString() : null; } }

        /// <summary>
        /// Maps a phase name to its localized resource text. Any name not listed, including null,
        /// is returned unchanged, so an unlisted phase still displays in raw form.
        /// </summary>
        public string PhaseStringToLocalizedString(string PhaseString)
        {
            switch (PhaseString)
            {
                case "Idle":                            return Resources.Idle;

                case "Init":                            return Resources.Init;
                case "GetInfo":                         return Resources.GetInfo;
                case "ScanShortcuts":                   return Resources.ScanShortcuts;
                case "ScanOthers":                      return Resources.ScanOthers;
                case "Preparing":                       return Resources.Preparing;
                case "Building":                        return Resources.Building;
                case "SavingLog":                       return Resources.SavingLog;
                case "CheckingVersion":                 return Resources.CheckingVersion;

                case "Connecting":                      return Resources.Connecting;
                case "GetSnapshot" :                    return Resources.GetSnapshot;
                case "GetSnapshotEnded":                return Resources.GetSnapshotEnded;
                    
                case "WaitingForConnection":            return Resources.WaitingForConnection;
                case "FailedToAccept":                  return Resources.FailedToAccept;
                case "ConnectedOn":                     return Resources.ConnectedOn;
                case "WaitingForCommand":               return Resources.WaitingForCommand;
                case "ProcessingCommand":               return Resources.ProcessingCommand;
                case "AnalyzingPC":                     return Resources.AnalyzingPC;
                case "WaitingToCompleteTransfer":       return Resources.WaitingToCompleteTransfer;
                case "ReceivingTransferInstructions":   return Resources.ReceivingTransferInstructions;
                case "WaitingToTransferData":           return Resources.WaitingToTransferData;
                case "FinishedTransfer":                return Resources.FinishedTransfer;
                case "FinishedTransferWithError":       return Resources.FinishedTransferWithError;
                case "VersionError":                    return Resources.VersionError;
                case "InvalidCommand":                  return Resources.InvalidCommand;
                case "ListenProtocolEnded":             return Resources.ListenProtocolEnded;
                case "CommTest":                        return Resources.CommTest;
                case "CommTestSucceeded":               return Resources.CommTestSucceeded;
                case "CommTestFailed":                  return Resources.CommTestFailed;
                case "UnexpectedException":             return Resources.UnexpectedException;
                case "RemoteMachineNameReceived":       return Resources.RemoteMachineNameReceived;
                case "AuthorizingTransfer":             return Resources.AuthorizingTransfer;
                case "SendingJournal":                  return Resources.SendingJournal;
                case "ReceivingVan":                    return Resources.ReceivingVan;

                case "Initializing":                    return Resources.Initializing;
                case "ReadingHeader":                   return Resources.ReadingHeader;
                case "ProcessingHeader":                return Resources.ProcessingHeader;
                case "ProcessingData":                  return Resources.ProcessingData;
                case "SendingEnd":                      return Resources.SendingEnd;

                case "ApplicationAutoRun":              return Resources.ApplicationAutoRun;
            }
            return PhaseString;
        }

        /// <summary>
        /// Maps each activity type to localized text. ExpandVan and LoadLegacyVan are given the
        /// unknown-type text, and any value not listed falls back to its enum name.
        /// </summary>
        public string TypeEnumToString(ActivityType type)
        {
            string _type;
            switch (type)
            {
                case ActivityType.Unknown:
                    _type = Resources.ActivityTypeUnknown;
                    break;
                case ActivityType.AppInventory:
                    _type = Resources.ActivityTypeAppInventory;
                    break;
                case ActivityType.Discovery:
                    _type = Resources.ActivityTypeDiscovery;
                    break;
                case ActivityType.SaveSnapshot:
                    _type = Resources.ActivityTypeSaveSnapshot;
                    break;
                case ActivityType.GetSnapshot:
                    _type = Resources.ActivityTypeGetSnapshot;
                    break;
                case ActivityType.BuildChangeLists:
                    _type = Resources.ActivityTypeBuildChangeLists;
                    break;
                case ActivityType.SaveMovingVan:
                    _type = Resources.ActivityTypeSaveMovingVan;
                    break;
                case ActivityType.Transfer:
                    _type = Resources.ActivityTypeTransfer;
                    break;
                case ActivityType.Listen:
                    _type = Resources.ActivityTypeListen;
                    break;
                case ActivityType.Undo:
                    _type = Resources.ActivityTypeUndo;
                    break;
                case ActivityType.ExpandSnapshot:
                    _type = Resources.ActivityTypeExpandSnapshot;
                    break;
                case ActivityType.ExpandVan:
                    _type = Resources.ActivityTypeUnknown;
                    break;
                case ActivityType.LoadLegacyVan:
                    _type = Resources.ActivityTypeUnknown;
                    break;
                default:
                    _type = type.ToString();
                    break;
            }
            return _type;
        }

        /// <summary>
        /// Maps a state to localized text. For FailureState the failure reason of the current Info
        /// is appended directly after the failure text, with no separator added here.
        /// </summary>
        public string StateEnumToString(ActivityState state)
        {
            string _info;
            switch (state)
            {
                case ActivityState.CreationFailed:
                    _info = Resources.ActivityStateCreationFailed;
                    break;
                case ActivityState.IdleState:
                    _info = Resources.ActivityStateIdle;
                    break;
                case ActivityState.ActiveState:
                    _info = Resources.ActivityStateActive;
                    break;
                case ActivityState.CancelPending:
                    _info = Resources.ActivityStateCancelPending;
                    break;
                case ActivityState.SuccessState:
                    _info = Resources.ActivityStateSuccess;
                    break;
                case ActivityState.FailureState:
                    _info = Resources.ActivityStateFailure + Info.FailureReasonString;
                    break;
                default:
                    _info = state.ToString();
                    break;
            }

            return _info;
        }

        private ProgressInfo _progress;

        /// <summary>
        /// Same diff pattern as Info: appearance or removal of a progress record raises every
        /// progress property, otherwise only the fields that differ are raised.
        /// </summary>
        internal ProgressInfo Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                if (_progress == null)
                {
                    _progress = value;
                    if (value != null)
                    {
                        RaiseProgressPropertiesChanged();
                    }
                    return;
                }
                else if (value == null)
                {
                    _progress = value;
                    RaiseProgressPropertiesChanged();
                    return;
                }


                var oldvalue = _progress;
                _progress = value;

                if (oldvalue.TimeStampUtc != _progress.TimeStampUtc) { RaisePropertyChanged("TimeStamp"); }
                if (oldvalue.Task != _progress.Task) { RaisePropertyChanged("Task"); }
                if (oldvalue.Action != _progress.Action) { RaisePropertyChanged("Action"); }
                if (oldvalue.Item != _progress.Item) { RaisePropertyChanged("Item"); }
                if (oldvalue.Percentage != _progress.Percentage) { RaisePropertyChanged("Percentage"); }
                if (oldvalue.BytesProcessed != _progress.BytesProcessed) { RaisePropertyChanged("BytesProcessed"); }
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the progress area keeps its layout space while there is
        /// no progress.
        /// </summary>
        public Visibility ProgressVisibility { get { return Progress != null ? Visibility.Visible : Visibility.Hidden; } }

        public string TimeStamp { get { return Progress?.TimeStampUtc.ToLocalTime().ToString(); } }
        public string Task { get { return Progress?.Task; } }
        public string Action { get { return Progress?.Action; } }
        public string Item { get { return Progress?.Item; } }
        /// <summary>
        /// Reads as 0 when there is no progress record.
        /// </summary>
        public int Percentage { get { return Progress != null ? Progress.Percentage : 0; } }
        /// <summary>
        /// Zero bytes display as empty. Otherwise the count gets group separators and no decimals,
        /// so 1234567 becomes 1,234,567 under an English culture.
        /// </summary>
        public string BytesProcessed { get { return (Progress != null && Progress.BytesProcessed != 0) ? Progress.BytesProcessed.ToString("N0") : null; } }

        /// <summary>
        /// Assigns the fields directly, bypassing the setters, so construction raises no
        /// notifications and does not clear the given progress.
        /// </summary>
        public ActivityModel(ActivityInfo info, ProgressInfo progress)
        {
            _info = info;
            _progress = progress;
        }

        /// <summary>
        /// Every display property that depends on Info; used when the record appears, disappears or
        /// changes type.
        /// </summary>
        private void RaiseActivityPropertiesChanged()
        {
            RaisePropertyChanged("Type");
            RaisePropertyChanged("State");
            RaisePropertyChanged("Phase");
            RaisePropertyChanged("StartTime");
            RaisePropertyChanged("EndTime");
            RaisePropertyChanged("Status");
        }

        /// <summary>
        /// ProgressVisibility is raised only here, which covers every case where it can change,
        /// since it depends only on whether a progress record exists.
        /// </summary>
        private void RaiseProgressPropertiesChanged()
        {
            RaisePropertyChanged("TimeStamp");
            RaisePropertyChanged("Task");
            RaisePropertyChanged("Action");
            RaisePropertyChanged("Item");
            RaisePropertyChanged("Percentage");
            RaisePropertyChanged("BytesProcessed");
            RaisePropertyChanged("ProgressVisibility");
        }
    }
}
