/*
 * Backs a policy-editor tab that registers source and destination machine pairs with a remote
 * registration server and keeps the resulting encrypted validation codes in the engine policy's
 * Validations list. Single entries flow from OnAddCommand, which checks the user details and opens
 * a popup with a fresh SelectedValidation, to OnPerformValidationCommand, which posts it through
 * PostValidationAsync and adds it when the XML reply reports success. Batch entries pass through a
 * wizard driven by CurrentBatchRegScreen: the Initial screen picks a CSV file, Import parses it
 * into BatchValidations, and Progress posts each row through PerformBatchValidation. Both paths
 * share ValidationExists, GetMachineId and SetTabImage, and RefreshPage reloads the fields from
 * the policy whenever a RegistrationUpdated event arrives.
 */
using static PCmover.Infrastructure.EnginePolicy;
using Elretra.Tools.Popups;
using Prism.Commands;
using Prism.Events;
using PCmover.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using TransferManager.Infrastructure.UiEvents;
using Unity;

namespace PolicyEditorModule.ViewModels.EnginePolicy
{
    /// <summary>
    /// Relies on members inherited from TabViewModelBase and not declared here: policy,
    /// UnchangedPolicy, container, eventAggregator, SetPolicyProperty, Changed and IsModified.
    /// </summary>
    public class RegistrationTabViewModel : TabViewModelBase
    {
        /// <summary>
        /// Pairs each command with its can-execute check, then subscribes to RegistrationUpdated
        /// with ThreadOption.UIThread so that RefreshPage sets bound properties on the UI thread.
        /// </summary>
        public RegistrationTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title = Properties.Resources.PreRegTitle;
            HelpHtml = Properties.Resources.EngRegHelp;
            HelpURL = Properties.Resources.EngRegHelpURL;
            HelpBottom = Properties.Resources.EngRegHelpBottom;

            // A DelegateCommand re-evaluates its can-execute method only when
            // RaiseCanExecuteChanged is called, which is why several property setters below raise
            // it for the commands that depend on them.
            OnAdd = new DelegateCommand(OnAddCommand, CanOnAddCommand);
            OnRemove = new DelegateCommand(OnRemoveCommand, CanOnRemoveCommand);
            OnPerformValidation = new DelegateCommand(OnPerformValidationCommand, CanOnPerformValidationCommand);
            OnValidationCanceled = new DelegateCommand(OnValidationCanceledCommand, CanOnValidationCanceledCommand);
            OnBatchRegister = new DelegateCommand(OnBatchRegisterCommand, CanOnBatchRegisterCommand);
            OnCancel = new DelegateCommand(OnCancelCommand, CanOnCancelCommand);
            OnBack = new DelegateCommand(OnBackCommand, CanOnBackCommand);
            OnNext = new DelegateCommand(OnNextCommand, CanOnNextCommand);
            OnBrowse = new DelegateCommand(OnBrowseCommand, CanOnBrowseCommand);

            eventAggregator.GetEvent<RegistrationUpdated>().Subscribe(OnRegistrationUpdated, ThreadOption.UIThread);
        }

        #region Properties

        /// <summary>
        /// After RefreshPage this holds either an empty string or a fixed mask, never the decrypted
        /// serial; PostValidationAsync decrypts the real serial again from the policy when it
        /// posts.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return _SerialNumber;
            }
            set
            {
                SetProperty(ref _SerialNumber, value);
                // Batch registration needs SerialNumber, Name and Email all non-blank, so each of
                // the three setters re-checks it.
                OnBatchRegister.RaiseCanExecuteChanged();
            }
        }
        private string _SerialNumber;

        /// <summary>
        /// Sent as the "user" field of every registration post.
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                SetProperty(ref _Name, value);
                OnBatchRegister.RaiseCanExecuteChanged();
            }
        }
        private string _Name;

        /// <summary>
        /// Sent as the "email" field of every registration post.
        /// </summary>
        public string Email
        {
            get
            {
                return _Email;
            }
            set
            {
                SetProperty(ref _Email, value);
                OnBatchRegister.RaiseCanExecuteChanged();
            }
        }
        private string _Email;

        /// <summary>
        /// Assigning a new collection goes through the inherited SetPolicyProperty together with
        /// the policy's Registration object, while Add and Remove calls elsewhere change the
        /// current instance in place without passing through this setter.
        /// </summary>
        public ObservableCollection<ValidationCodePolicy> Validations
        {
            get
            {
                return _Validations;
            }
            set
            {
                SetPolicyProperty(nameof(Validations), policy.enginePolicy.Registration, ref _Validations, value, nameof(Validations));
            }
        }
        private ObservableCollection<ValidationCodePolicy> _Validations;

        /// <summary>
        /// Serves both as the grid selection and as the entry being filled in the add popup;
        /// OnAddCommand replaces it with a new object before opening that popup.
        /// </summary>
        public ValidationCodePolicy SelectedValidation
        {
            get
            {
                return _SelectedValidation;
            }
            set
            {
                SetProperty(ref _SelectedValidation, value);
                // Removal requires a selected entry, so the Remove command is re-checked whenever
                // the selection changes.
                OnRemove.RaiseCanExecuteChanged();
            }
        }
        private ValidationCodePolicy _SelectedValidation;

        public bool IsValidationPopupOpen
        {
            get
            {
                return _IsValidationPopupOpen;
            }
            set
            {
                SetProperty(ref _IsValidationPopupOpen, value);
            }
        }
        private bool _IsValidationPopupOpen;

        /// <summary>
        /// Holds the grid's multi-selection; OnRemoveCommand uses it instead of SelectedValidation
        /// when more than one item is selected.
        /// </summary>
        public IList SelectedValues
        {
            get
            {
                return _SelectedValues;
            }
            set
            {
                SetProperty(ref _SelectedValues, value);
                OnRemove.RaiseCanExecuteChanged();
            }
        }
        private IList _SelectedValues;

        public bool IsBatchRegistraionPopupOpen
        {
            get
            {
                return _IsBatchRegistraionPopupOpen;
            }
            set
            {
                SetProperty(ref _IsBatchRegistraionPopupOpen, value);
            }
        }
        private bool _IsBatchRegistraionPopupOpen;

        /// <summary>
        /// Read by Import: when true, the first line is consumed for column detection and is never
        /// imported as a pair.
        /// </summary>
        public bool IsFirstRowHeader
        {
            get
            {
                return _IsFirstRowHeader;
            }
            set
            {
                SetProperty(ref _IsFirstRowHeader, value);
            }
        }
        private bool _IsFirstRowHeader;

        public string BatchRegTitle
        {
            get
            {
                return _BatchRegTitle;
            }
            set
            {
                SetProperty(ref _BatchRegTitle, value);
            }
        }
        private string _BatchRegTitle;

        public string BatchRegPath
        {
            get
            {
                return _BatchRegPath;
            }
            set
            {
                SetProperty(ref _BatchRegPath, value);
                // On the Initial screen, Next is allowed only when this path names an existing
                // file, so a new path re-checks it.
                OnNext.RaiseCanExecuteChanged();
            }
        }
        private string _BatchRegPath;

        /// <summary>
        /// OnNextCommand and OnBackCommand step through these values with ++, -- and ordered
        /// comparisons, so the members must stay in wizard order.
        /// </summary>
        public enum Screen
        {
            Initial,
            Import,
            Progress,
            Done
        }

        /// <summary>
        /// Each assignment sets the popup title for the new screen and re-checks Next, Back and
        /// Cancel, because all three depend on which screen is showing.
        /// </summary>
        public Screen CurrentBatchRegScreen
        {
            get
            {
                return _CurrentBatchRegScreen;
            }
            set
            {
                SetProperty(ref _CurrentBatchRegScreen, value);
                switch (_CurrentBatchRegScreen)
                {
                    case Screen.Initial: BatchRegTitle = Properties.Resources.EngRegEnterPath; break;
                    case Screen.Import: BatchRegTitle = Properties.Resources.EngRegVerify; break;
                    case Screen.Progress: BatchRegTitle = Properties.Resources.EngRegPleaseWait; break;
                    // Reaching Done also marks the batch complete; OnBatchRegisterCommand clears
                    // this flag again before the wizard reopens.
                    case Screen.Done: BatchRegTitle = Properties.Resources.EngRegBatchRegDone; IsBatchRegistrationComplete = true; break;
                    default:
                        break;
                }

                OnNext.RaiseCanExecuteChanged();
                OnBack.RaiseCanExecuteChanged();
                OnCancel.RaiseCanExecuteChanged();
            }
        }
        private Screen _CurrentBatchRegScreen;

        /// <summary>
        /// Rows parsed from the CSV file, rebuilt on each Import and set to null by Cancel; they
        /// enter Validations only as copies made by PerformBatchValidation.
        /// </summary>
        public ObservableCollection<ValidationCodePolicy> BatchValidations
        {
            get
            {
                return _BatchValidations;
            }
            set
            {
                SetProperty(ref _BatchValidations, value);
            }
        }
        private ObservableCollection<ValidationCodePolicy> _BatchValidations;

        /// <summary>
        /// Percentage from 0 to 100; on the Progress screen Next is allowed only at exactly 100,
        /// which PerformBatchValidation assigns before it moves on.
        /// </summary>
        public double BatchProgress
        {
            get
            {
                return _BatchProgress;
            }
            set
            {
                SetProperty(ref _BatchProgress, value);
            }
        }
        private double _BatchProgress;

        /// <summary>
        /// Built up by PerformBatchValidation with one line per row, giving the pair and either
        /// "Already validated." or the server's message.
        /// </summary>
        public string BatchDoneMessage
        {
            get
            {
                return _BatchDoneMessage;
            }
            set
            {
                SetProperty(ref _BatchDoneMessage, value);
            }
        }

        public bool IsBatchRegistrationComplete
        {
            get
            {
                return _IsBatchRegistrationComplete;
            }
            set
            {
                SetProperty(ref _IsBatchRegistrationComplete, value);
            }
        }
        private string _BatchDoneMessage;

        private bool _IsBatchRegistrationComplete;
        #endregion
        #region Commands

        #region OnAdd
        public DelegateCommand OnAdd { get; }
        private bool CanOnAddCommand()
        {
            return true;
        }

        /// <summary>
        /// Refreshes first so the checks below see the values held in the policy; with false,
        /// RefreshPage reaches no await and finishes before this method continues. The new entry is
        /// added to Validations only later, by OnPerformValidationCommand after a successful reply.
        /// </summary>
        private async void OnAddCommand()
        {
            // make sure the form is up to date
            RefreshPage(false);

            // _SerialNumber is empty or the mask at this point, so the check only asks whether the
            // policy holds a serial at all.
            if (string.IsNullOrEmpty(_SerialNumber) || string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Email))
            {
                await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Properties.Resources.PreValidationUserInfo, Properties.Resources.ERROR, PopupEvents.MBType.OK);
                return;
            }

            MessageBoxResult result = await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Properties.Resources.PreValidationConfirmAdd, Properties.Resources.CONFIRM, PopupEvents.MBType.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                SelectedValidation = new ValidationCodePolicy();
                IsValidationPopupOpen = true;
            }
        }
        #endregion OnAdd

        #region OnRemove
        public DelegateCommand OnRemove { get; }
        private bool CanOnRemoveCommand()
        {
            return SelectedValidation != null;
        }

        /// <summary>
        /// After confirmation, removes either the whole multi-selection or the single selected
        /// entry, then updates the modified flag.
        /// </summary>
        private async void OnRemoveCommand()
        {
            MessageBoxResult result = await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Properties.Resources.PreValidationConfirmRemove, Properties.Resources.CONFIRM, PopupEvents.MBType.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                // With several rows selected, builds a filtered copy and assigns it through the
                // Validations setter; for example, three selected of ten leaves a new collection
                // of seven. A single selection is removed from the current collection in place.
                if (SelectedValues.Count > 1)
                {
                    List<ValidationCodePolicy> newList = new List<ValidationCodePolicy>(Validations);
                    newList.RemoveAll(x => SelectedValues.Contains(x));
                    Validations = new ObservableCollection<ValidationCodePolicy>(newList);
                }
                else
                {
                    Validations.Remove(SelectedValidation);
                }

                SetTabImage();
            }
        }
        #endregion OnRemove

        #region OnValidationCanceled
        public DelegateCommand OnValidationCanceled { get; }
        private bool CanOnValidationCanceledCommand()
        {
            return true;
        }

        /// <summary>
        /// Drops the pending entry and closes the popup; nothing has been added to Validations at
        /// this point.
        /// </summary>
        private void OnValidationCanceledCommand()
        {
            SelectedValidation = null;
            IsValidationPopupOpen = false;
        }
        #endregion OnValidationCanceled

        #region OnPerformValidation
        public DelegateCommand OnPerformValidation { get; }

        private bool CanOnPerformValidationCommand()
        {
            return true;
        }

        /// <summary>
        /// Closes the popup, rejects a pair already present, posts the entry and, when the reply's
        /// SpResult is 1, builds the validation code, encrypts it, adds the entry and writes the
        /// profile. A null reply skips every message, but SetTabImage still runs.
        /// </summary>
        private async void OnPerformValidationCommand()
        {
            string message = string.Empty;

            IsValidationPopupOpen = false;

            // A duplicate is judged on the source and destination network names only; machine IDs
            // are not compared.
            if (ValidationExists(SelectedValidation))
            {
                await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Properties.Resources.PreValidationAlreadyRegistered, "", PopupEvents.MBType.OK);
                return;
            }

            XElement response = await PostValidationAsync(SelectedValidation);

            if (response != null)
            {
                try
                {
                    message = response.Element("SpMessage")?.Value;
                    // Convert.ToInt32 returns 0 for a null string, so a missing SpResult counts as
                    // failure; a value that is not a number throws and is reported by the catch
                    // below.
                    if (Convert.ToInt32(response.Element("SpResult")?.Value) == 1)
                    {
                        int totalLicenses = Convert.ToInt32(response.Element("SpLicensesApproved")?.Value);
                        int licensesRemaining = Convert.ToInt32(response.Element("SpLicensesRemaining")?.Value);
                        // The server message is followed by a blank line and then the approved and
                        // remaining license counts, one per line.
                        message += System.Environment.NewLine + System.Environment.NewLine + Properties.Resources.EngRegLicenses + " " + totalLicenses.ToString() + System.Environment.NewLine + Properties.Resources.EngRegLicensesRemaining + " " + licensesRemaining.ToString() + System.Environment.NewLine;
                        uint transferId = Convert.ToUInt32(response.Element("SpTransferId")?.Value);
                        // The edition letter is "G" when the policy type is GHOST and "E" for
                        // every other type.
                        string editionString = (policy.PolicyType == PCmover.Infrastructure.DefaultPolicy.DefaultType.GHOST) ? "G" : "E";

                        Elretra.Pcmover.Service.ValidationCodeTransfer validation = new Elretra.Pcmover.Service.ValidationCodeTransfer(editionString, SelectedValidation.SrcNetworkName, SelectedValidation.SrcMachineId, SelectedValidation.DstNetworkName, SelectedValidation.DstMachineId);
                        validation.TransferId = transferId;

                        bool FIPS = policy.enginePolicy.UseFips;
                        SelectedValidation.fips = FIPS;
                        SelectedValidation.Value = Encryptor.Encrypt(validation.ValidationCode, FIPS);
                        Validations?.Add(SelectedValidation);
                        // Writes the profile to the policy path right away, so a successful
                        // registration is saved without a separate save step.
                        policy.WriteProfile(policy.PolicyPath);
                    }

                }
                catch (Exception e)
                {
                    await WPFMessageBox.ShowDialogAsync(container, eventAggregator, e.Message, Properties.Resources.ERROR, PopupEvents.MBType.OK);
                }

                // SpMessage is read before any conversion, so it is still shown after the error
                // box when a later conversion throws.
                if (!string.IsNullOrEmpty(message))
                await WPFMessageBox.ShowDialogAsync(container, eventAggregator, message, Properties.Resources.PreRegTitle, PopupEvents.MBType.OK);
            }

            SetTabImage();
        }
        #endregion OnPerformValidation

        #region OnBatchRegister
        public DelegateCommand OnBatchRegister { get; }

        private bool CanOnBatchRegisterCommand()
        {
            if (string.IsNullOrWhiteSpace(SerialNumber) || string.IsNullOrWhiteSpace(Email) || string.IsNullOrWhiteSpace(Name))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts the wizard on the Initial screen, which also sets its title, and clears the
        /// completion flag left by any earlier run.
        /// </summary>
        private void OnBatchRegisterCommand()
        {
            CurrentBatchRegScreen = Screen.Initial;
            IsBatchRegistrationComplete = false;
            IsBatchRegistraionPopupOpen = true;
        }

        #endregion OnBatchRegister

        #region OnCancel
        public DelegateCommand OnCancel { get; }

        /// <summary>
        /// Cancel is allowed only before posting begins, on the Initial and Import screens.
        /// </summary>
        private bool CanOnCancelCommand()
        {
            switch (CurrentBatchRegScreen)
            {
                case Screen.Initial:
                    return true;
                case Screen.Import:
                    return true;
                case Screen.Progress:
                    return false;
                case Screen.Done:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Discards the imported rows; none of them can be in Validations yet, because only the
        /// Progress step adds entries.
        /// </summary>
        private void OnCancelCommand()
        {
            BatchValidations = null;
            IsBatchRegistraionPopupOpen = false;
        }
        #endregion OnCancel

        #region OnBack
        public DelegateCommand OnBack { get; }
        /// <summary>
        /// Back is offered only from Import, returning to the path screen.
        /// </summary>
        private bool CanOnBackCommand()
        {
            switch (CurrentBatchRegScreen)
            {
                case Screen.Initial:
                    return false;
                case Screen.Import:
                    return true;
                case Screen.Progress:
                    return false;
                case Screen.Done:
                    return false;
                default:
                    return true;
            }
        }

        private void OnBackCommand()
        {
            // The guard keeps the screen from stepping below Initial.
            if (CurrentBatchRegScreen > Screen.Initial)
            {
                CurrentBatchRegScreen--;
            }
        }
        #endregion OnBack

        #region OnNext
        public DelegateCommand OnNext { get; }

        private bool CanOnNextCommand()
        {
            switch (CurrentBatchRegScreen)
            {
                case Screen.Initial:
                    // File.Exists is evaluated only when the command is re-checked, such as after
                    // BatchRegPath or the screen changes.
                    return File.Exists(BatchRegPath);
                case Screen.Import:
                    return true;
                case Screen.Progress:
                    return BatchProgress == 100;
                case Screen.Done:
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Advances one screen, then runs the work for the screen just entered. From Initial,
        /// Import parses the file; from Import, PerformBatchValidation posts every row and moves
        /// itself on to Done; on Done the guard keeps the screen at Done and the popup closes.
        /// </summary>
        private async void OnNextCommand()
        {
            if (CurrentBatchRegScreen < Screen.Done)
            {
                CurrentBatchRegScreen++;
            }

            if (CurrentBatchRegScreen == Screen.Import)
                await Import();
            else if (CurrentBatchRegScreen == Screen.Progress)
                await PerformBatchValidation();
            else if (CurrentBatchRegScreen == Screen.Done)
                IsBatchRegistraionPopupOpen = false;
        }
        #endregion OnNext

        #region OnBrowse
        public DelegateCommand OnBrowse { get; }
        private bool CanOnBrowseCommand()
        {
            return true;
        }

        /// <summary>
        /// Uses a WinForms open dialog filtered to CSV files; CheckFileExists limits the choice to
        /// existing files, and setting BatchRegPath re-checks Next.
        /// </summary>
        private void OnBrowseCommand()
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*";
            fileDialog.CheckFileExists = true;
            System.Windows.Forms.DialogResult result = fileDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                BatchRegPath = fileDialog.FileName;
            }
        }
        #endregion OnBrowse
        #endregion

        #region Methods

        private void OnRegistrationUpdated()
        {
            RefreshPage(false);
        }

        /// <summary>
        /// With setDefault, a non-empty list first asks for confirmation, and any answer but Yes
        /// leaves everything unchanged. Only Validations comes from UnchangedPolicy on a reset; the
        /// serial, name and email always come from the current policy.
        /// </summary>
        public override async void RefreshPage(bool setDefault)
        {
            if (setDefault && Validations.Count > 0)
            {
                MessageBoxResult result = await WPFMessageBox.ShowDialogAsync(
                                                container,
                                                eventAggregator,
                                                Properties.Resources.EngRegConfirmReset,
                                                Properties.Resources.CONFIRM,
                                                PopupEvents.MBType.YesNo,
                                                MessageBoxImage.Warning);
                if (result != MessageBoxResult.Yes) return;
            }

            PCmover.Infrastructure.DefaultPolicy policyToUse = setDefault ? UnchangedPolicy : policy;

            // The decrypted serial is only tested for emptiness, so a non-empty serial always
            // shows the same fixed mask.
            SerialNumber = string.IsNullOrEmpty(Encryptor.Decrypt(policy?.licensePagePolicy?.LpSerialNumber, policy.enginePolicy.UseFips)) ? string.Empty : "•••••••-••••••-•••";
            Name = policy?.licensePagePolicy.LpUser;
            Email = policy?.licensePagePolicy.LpEmail;
            // Builds a new collection from the chosen policy's list and assigns it through the
            // Validations setter.
            Validations = new ObservableCollection<ValidationCodePolicy>(policyToUse?.enginePolicy?.Registration.Validations);
        }
        /// <summary>
        /// Sets IsModified by comparing the untouched policy's validations with the current
        /// policy's validations through the inherited Changed.
        /// </summary>
        protected override void SetTabImage()
        {
            IsModified = Changed(UnchangedPolicy.enginePolicy.Registration.Validations, policy.enginePolicy.Registration.Validations);
        }

        #region Validation
        /// <summary>
        /// Returns false for a null or empty list; otherwise true when any entry has the same
        /// source and destination network names.
        /// </summary>
        private bool ValidationExists(ValidationCodePolicy validation)
        {
            if (Validations == null || Validations.Count == 0) return false;

            return Validations.Any(x => x.DstNetworkName == validation.DstNetworkName && x.SrcNetworkName == validation.SrcNetworkName);
        }

        /// <summary>
        /// Gives a machine the same ID everywhere it appears: a name already used as a destination
        /// reuses that entry's DstMachineId, then a name used as a source reuses SrcMachineId. For
        /// example, if an existing entry has destination "PC2" with ID 42, a new pair naming "PC2"
        /// also gets 42. Otherwise Random.Next(99) yields a value from 0 to 98.
        /// </summary>
        private uint GetMachineId(string NetworkName)
        {
            if (Validations == null || Validations.Count == 0) return (uint)_Random.Next(99);
            else if (Validations.Any(x => x.DstNetworkName == NetworkName))
                return Validations.First(x => x.DstNetworkName == NetworkName).DstMachineId;
            else if (Validations.Any(x => x.SrcNetworkName == NetworkName))
                return Validations.First(x => x.SrcNetworkName == NetworkName).SrcMachineId;

            return (uint)_Random.Next(99);
        }
        #endregion Validation

        #region Batch Valiation
        /// <summary>
        /// One Random instance shared by every GetMachineId call.
        /// </summary>
        private System.Random _Random = new System.Random();
        /// <summary>
        /// Rebuilds BatchValidations from the CSV file one line at a time. The columns are chosen
        /// once, from the header row when IsFirstRowHeader is set and otherwise as columns 0 and 1.
        /// An error reading the file is shown in a message box, and any rows already added are
        /// kept.
        /// </summary>
        private async Task Import()
        {
            BatchValidations = new ObservableCollection<ValidationCodePolicy>();
            if (File.Exists(BatchRegPath))
            {
                try
                {
                    int colOld = -1;
                    int colNew = -1;
                    int currentLine = 0;

                    foreach (string line in File.ReadAllLines(BatchRegPath))
                    {
                        // RemoveEmptyEntries drops blank fields, so in a line such as "a,,b" the
                        // field "b" moves to index 1.
                        string[] data = line.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        if (colNew < 0) // if we don't know the columns yet
                        {
                            if (IsFirstRowHeader)
                            {
                                for (int i = 0; i < data.Length; i++)
                                {
                                    // "old" is matched case-sensitively while "source" is matched
                                    // after lowering; for example, the header "target,source"
                                    // gives colOld = 1 and colNew = 0.
                                    if (data[i].Contains("old") || data[i].ToLower().Contains("source"))
                                        colOld = i;
                                    else if (data[i].Contains("new") || data[i].ToLower().Contains("target"))
                                        colNew = i;
                                }

                                // Didn't find the column headers. Assume colum 1 and 2.
                                if (colOld < 0 || colNew < 0)
                                {
                                    colOld = 0;
                                    colNew = 1;
                                }
                                // The header row is consumed here and never imported, and it is
                                // not counted in currentLine.
                                continue;
                            }
                            else
                            {
                                colOld = 0;
                                colNew = 1;
                            }
                        }

                        // Counts data rows only, so the number in the error message is the row's
                        // position after any header.
                        currentLine++;
                        try
                        {
                            // Duplicate pairs inside the file are skipped, comparing names after
                            // stripping double quotes, so each source/destination pair is posted at
                            // most once.
                            // A row with fewer fields than the chosen column index throws here, which
                            // asks whether to keep importing; answering anything but yes stops at this
                            // row and keeps the rows already read.
                            if (!BatchValidations.Any(x => x.SrcNetworkName == data[colOld].Replace("\"", "") && x.DstNetworkName == data[colNew].Replace("\"", "")))
                                BatchValidations.Add(new ValidationCodePolicy { SrcNetworkName = data[colOld].Replace("\"", ""), DstNetworkName = data[colNew].Replace("\"", "") });
                        }
                        catch (Exception)
                        {
                            string msg = string.Format(Properties.Resources.EngRegBatchError, (currentLine));
                            MessageBoxResult result = await WPFMessageBox.ShowDialogAsync(
                                                                container,
                                                                eventAggregator,
                                                                msg,
                                                                Properties.Resources.ERROR,
                                                                PopupEvents.MBType.YesNo,
                                                                MessageBoxImage.Error);

                            if (result != MessageBoxResult.Yes)
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    await WPFMessageBox.ShowDialogAsync(container, eventAggregator, e.Message, Properties.Resources.ERROR, PopupEvents.MBType.OK);
                }
            }
        }

        /// <summary>
        /// Posts each imported row that is not already in Validations, appends a result line to
        /// BatchDoneMessage and advances BatchProgress, then moves to the Done screen. The server
        /// message is appended whenever it is non-blank, whether or not SpResult is 1. A null reply
        /// adds no line. No profile is written here; SetTabImage only updates the modified flag.
        /// </summary>
        private async Task PerformBatchValidation()
        {
            BatchDoneMessage = string.Empty;
            BatchProgress = 0;
            foreach (ValidationCodePolicy validation in BatchValidations)
            {
                if (ValidationExists(validation))
                {
                    BatchDoneMessage += validation.SrcNetworkName + ", " + validation.DstNetworkName + " - Already validated." + Environment.NewLine;
                }
                else
                {
                    XElement response = await PostValidationAsync(validation);

                    if (response != null)
                    {
                        string message = response.Element("SpMessage")?.Value;
                        if (Convert.ToInt32(response.Element("SpResult")?.Value) == 1)
                        {
                            uint transferId = Convert.ToUInt32(response.Element("SpTransferId")?.Value);

                            // The edition letter here is always "E", unlike the single-entry path,
                            // which picks it from the policy type.
                            Elretra.Pcmover.Service.ValidationCodeTransfer v = new Elretra.Pcmover.Service.ValidationCodeTransfer("E", validation.SrcNetworkName, validation.SrcMachineId, validation.DstNetworkName, validation.DstMachineId);
                            v.TransferId = transferId;

                            bool FIPS = policy.enginePolicy.UseFips;
                            validation.fips = FIPS;
                            validation.Value = Encryptor.Encrypt(v.ValidationCode, FIPS);
                            // Adds a separate copy with the same fields, so the entry in
                            // Validations is a different object from the row in BatchValidations.
                            Validations?.Add(new ValidationCodePolicy
                            {
                                DstMachineId = validation.DstMachineId,
                                DstNetworkName = validation.DstNetworkName,
                                fips = validation.fips,
                                SrcMachineId = validation.SrcMachineId,
                                SrcNetworkName = validation.SrcNetworkName,
                                Value = validation.Value
                            });
                        }
                        if (!string.IsNullOrWhiteSpace(message))
                            BatchDoneMessage += validation.SrcNetworkName + ", " + validation.DstNetworkName + " - " + message + Environment.NewLine;
                    }
                }

                // Pauses 100 ms after every row, including skipped rows and rows whose post
                // failed.
                await Task.Delay(100);
                // Each row advances the bar by its share of 100; rounding may leave it just short,
                // so the assignment after the loop forces exactly 100.
                BatchProgress += (100.0 / BatchValidations.Count);
            }
            BatchProgress = 100;
            // Steps from Progress to Done, whose setter sets the done title and marks the batch
            // complete.
            CurrentBatchRegScreen++;
            SetTabImage();
        }
        /// <summary>
        /// Assigns machine IDs to the entry, then posts its details with the decrypted serial and
        /// the user's name and email on a thread-pool thread. It returns the root of the XML reply,
        /// or null when any step throws, because the empty catch swallows every error.
        /// </summary>
        private async Task<XElement> PostValidationAsync(ValidationCodePolicy ValidationCode)
        {
            byte[] responseArray;
            string serialNumber = Encryptor.Decrypt(policy?.licensePagePolicy?.LpSerialNumber, policy.enginePolicy.UseFips);
            XElement response = null;

            // The IDs are stored on the entry before posting, so callers build the validation code
            // from the same IDs that were sent.
            ValidationCode.SrcMachineId = GetMachineId(ValidationCode.SrcNetworkName);
            ValidationCode.DstMachineId = GetMachineId(ValidationCode.DstNetworkName);

            await Task.Run(() =>
            {
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Encoding = Encoding.UTF8;
                        Uri ServerUri = new Uri(Properties.Resources.PreValidationRegistrationServer);

                        // ServicePointManager.SecurityProtocol is a process-wide setting, so this
                        // also applies to other connections made afterwards by the same process.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        ServicePoint port = ServicePointManager.FindServicePoint(ServerUri);
                        // Turning off Expect100Continue for this server makes the POST send its
                        // body at once instead of waiting for a 100-Continue reply.
                        port.Expect100Continue = false;

                        System.Collections.Specialized.NameValueCollection postData = new System.Collections.Specialized.NameValueCollection()
                        {
                            { "key", serialNumber },
                            { "prd", Properties.Resources.PreValidationProductId },
                            { "bld", Properties.Resources.PreValidationBuild },
                            { "type", "4" },
                            { "srcid", ValidationCode.SrcMachineId.ToString() },
                            { "srcname", ValidationCode.SrcNetworkName },
                            { "dstid", ValidationCode.DstMachineId.ToString() },
                            { "dstname", ValidationCode.DstNetworkName },
                            { "user", Name },
                            { "email", Email },
                            { "oem", Properties.Resources.PreValidationOEM }
                        };

                        // UploadValues sends the collection as a form-urlencoded POST body and
                        // returns the raw response bytes.
                        responseArray = client.UploadValues(ServerUri, "POST", postData);
                    }
                    // The root element holds the Sp* child elements that both callers read.
                    response = XDocument.Parse(Encoding.UTF8.GetString(responseArray)).Root;
                }
                catch
                {
                }
            });
            return response;
        }
        #endregion Batch Validation

        #endregion


    }
}
