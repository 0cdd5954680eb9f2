/*
 * Holds the relay settings edited on the main page (relay name, key name, key and an optional
 * password) and moves them between the form, a JSON settings file and AzureWCFRelay. Menu actions
 * arrive as Open, Save, SaveAs and Close aggregator events from MainWindowViewModel, and each
 * successful open or save publishes UpdateTitle back with the file name. The path field remembers
 * the last opened or chosen file, so Save writes there and falls back to Save As only while it is
 * empty. When started with /uninstall or /install, the constructor does the work and exits the
 * process before the window is shown.
 */
using Elretra.Tools.Helpers.Wcf;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.IO;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace AzureRelaySetup.ViewModels
{
    public class MainPageViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;
        private readonly Unity.IUnityContainer container;

        string path;
        private string _RelayName;
        private string _KeyName;
        private string _Key;
        private string _PasswordStatus;
        private string _Password;

        public MainPageViewModel(Unity.IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.container = container;
            this.Verify = new DelegateCommand(OnVerify, CanOnVerify);
            this.Install = new DelegateCommand(OnInstall, CanOnInstall);
            this.SetPassword = new DelegateCommand(OnSetPassword, CanOnSetPassword);

            eventAggregator.GetEvent<PrismEvents.Open>().Subscribe(OnOpen);
            eventAggregator.GetEvent<PrismEvents.Save>().Subscribe(OnSave);
            eventAggregator.GetEvent<PrismEvents.SaveAs>().Subscribe(OnSaveAs);
            eventAggregator.GetEvent<PrismEvents.Close>().Subscribe(OnClose);

            // Default key name for a new configuration; Open replaces it with the file's value.
            KeyName = "RootManageSharedAccessKey";
            // Assigning the empty password also sets PasswordStatus to the not-set text.
            Password = string.Empty;
            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the program path, so args[1] is the mode. /uninstall removes the relay
            // and exits 0. /install reads the settings file named by args[2] and installs from it,
            // exiting 0 after Setup or 1 if the file cannot be opened. Any other argument, or
            // none, shows the main window.
            if (args.Length > 1)
            {
                if (args[1] == "/uninstall")
                {
                    AzureWCFRelay relay = new AzureWCFRelay(null);
                    relay.Uninstall();
                    Environment.Exit(0);
                }
                else if (args[1] == "/install")
                {
                    // This local hides the path field, so the file is read without becoming the
                    // page's current file.
                    string path = args[2];

                    if (Open(path))
                    {
                        AzureWCFRelay relay = new AzureWCFRelay(null);
                        relay.Setup(RelayName, KeyName, Key, true);
                        Environment.Exit(0);
                    }
                    else
                    {
                        Environment.Exit(1);
                    }
                }
                else
                {
                    Application.Current.MainWindow.Show();
                }
            }
            else
            {
                Application.Current.MainWindow.Show();
            }
        }

        public string RelayName
        {
            get { return _RelayName; }
            set { SetProperty(ref _RelayName, value); }
        }

        public string KeyName
        {
            get { return _KeyName; }
            set { SetProperty(ref _KeyName, value); }
        }

        public string Key
        {
            get { return _Key; }
            set { SetProperty(ref _Key, value); }
        }

        public string PasswordStatus
        {
            get { return _PasswordStatus; }
            set { SetProperty(ref _PasswordStatus, value); }
        }

#pragma warning disable CA1822 // Mark members as static
        public string Password
#pragma warning restore CA1822 // Mark members as static
        {
            get
            {
                return "PASSWORD_PLACEHOLDER";
            }

            // Private, so only this class changes it; PasswordStatus follows the value, e.g. "abc"
            // gives the PasswordSet text and "" gives the PasswordNotSet text. Callers must pass a
            // non-null value because Length is read.
            private set
            {
                _Password = value;
                PasswordStatus = _Password.Length > 0 ? Properties.Resources.PasswordSet : Properties.Resources.PasswordNotSet;
            }
        }
        public DelegateCommand SetPassword { get; private set; }
        private bool CanOnSetPassword()
        {
            return true;
        }
        /// <summary>
        /// Opens EnterPassword over the main window and maps its result: null (cancelled or closed)
        /// keeps the current password, a non-empty value replaces it, and an empty value clears it.
        /// </summary>
        private void OnSetPassword()
        {
            Dialogs.EnterPassword dlg = new Dialogs.EnterPassword();
            dlg.Owner = Application.Current.MainWindow;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.ShowDialog();
            if (dlg.Password == null)
            {
                return;
            }

            if (dlg.Password?.Length > 0)
            {
                Password = dlg.Password;
                // Clears the dialog's copy once it has been taken.
                dlg.Password = string.Empty;
            }
            else
            {
                Password = string.Empty;
            }
        }

        public DelegateCommand Verify { get; private set; }
        private bool CanOnVerify()
        {
            return true;
        }
        private void OnVerify()
        {
            if (VerifyRelay())
            {
                MessageBox.Show(Properties.Resources.VerificationSucceeded);
            }
            else
            {
                MessageBox.Show(Properties.Resources.VerificationFailed);
            }
        }

        public DelegateCommand Install { get; private set; }
        private bool CanOnInstall()
        {
            return true;
        }
        /// <summary>
        /// Installs with the form's values after ValidateData passes. On success it waits about a
        /// second after the message box is dismissed, then restarts the service on a thread-pool
        /// thread so the UI stays responsive during a stop wait of up to five seconds.
        /// </summary>
        private async void OnInstall()
        {
            if (ValidateData())
            {
                AzureWCFRelay relay = new AzureWCFRelay(null);
                bool result = relay.Setup(RelayName, KeyName, Key, true);
                if (result)
                {
                    MessageBox.Show(Properties.Resources.InstallSuccess);
                    await Task.Delay(1000);
                    await Task.Run(() => { RestartService(); });
                }
                else
                {
                    MessageBox.Show(Properties.Resources.InstallFail);
                }
            }
        }

        /// <summary>
        /// Returning true lets the region reuse this instance when it is navigated to again.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Ends the process at once, without asking to save changes.
        /// </summary>
        private void OnClose()
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Validation runs before the dialog, so invalid data never prompts for a file name;
        /// cancelling the dialog leaves path unchanged.
        /// </summary>
        private void OnSaveAs()
        {
            if (!ValidateData())
            {
                return;
            }

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
            {
                AddExtension = true,
                Filter = Properties.Resources.FileFilter
            };
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                path = dlg.FileName;
                // path is now a non-empty file name, so OnSave takes its Save branch instead of
                // coming back here, which ends the mutual calls.
                OnSave();
            }

            return;
        }

        private void OnSave()
        {
            if (!ValidateData())
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                OnSaveAs();
            }
            else
            {
                Save(path);
            }

            return;
        }

        /// <summary>
        /// Blanks the form and the password before loading, so a file that fails to open leaves
        /// empty fields rather than a mix of old and new values; path is set even when the open
        /// fails.
        /// </summary>
        private void OnOpen()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = Properties.Resources.FileFilter,
                CheckFileExists = true
            };
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                Key = string.Empty;
                KeyName = string.Empty;
                RelayName = string.Empty;
                Password = string.Empty;
                path = dlg.FileName;
                Open(path);
            }

            return;
        }

        /// <summary>
        /// Connects with the last Setup argument false and reports success only if the relay's bool
        /// conversion is true and ListRelays returns without throwing; any exception counts as
        /// failure.
        /// </summary>
        private bool VerifyRelay()
        {
            try
            {
                AzureWCFRelay relay = new AzureWCFRelay(null);
                relay.Setup(RelayName, KeyName, Key, false);
                if ((bool)relay)
                {
                    relay.ListRelays();
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Checks relay name, then key name, then key, and shows the message for the first one that
        /// is empty or whitespace-only, so at most one message appears per call.
        /// </summary>
        private bool ValidateData()
        {
            if (string.IsNullOrWhiteSpace(RelayName))
            {
                MessageBox.Show(Properties.Resources.ErrorRelayName);
                return false;
            }
            else if (string.IsNullOrWhiteSpace(KeyName))
            {
                MessageBox.Show(Properties.Resources.ErrorKeyName);
                return false;
            }
            else if (string.IsNullOrWhiteSpace(Key))
            {
                MessageBox.Show(Properties.Resources.ErrorKey);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the settings as JSON, overwriting the file. When Password is non-empty, a random
        /// 8-byte salt feeds PBKDF2 (Rfc2898DeriveBytes) to make a 32-byte key that encrypts Key,
        /// and Encrypted and Salt are stored so Open can derive the same key. Otherwise Key is
        /// stored as is and Salt stays null.
        /// </summary>
        private void Save(string path)
        {
            byte[] salt = null;
            string key = null;
            if (!string.IsNullOrEmpty(Password))
            {
                salt = new byte[8];
                using (RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider())
                {
                    rngCsp.GetBytes(salt);
                }
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(Password, salt);
                key = PCmover.Tools.Encryptor.Encrypt(Key, pdb.GetBytes(32));
            }
            else
            {
                key = Key;
            }
            Elretra.Tools.Helpers.Wcf.AzureRelay.AzureRelayData data = new Elretra.Tools.Helpers.Wcf.AzureRelay.AzureRelayData()
            {
                Encrypted = string.IsNullOrEmpty(Password) == false,
                Key = key,
                KeyName = KeyName,
                RelayName = RelayName,
                Salt = salt
            };
            JsonSerializer serializer = new JsonSerializer();
            // Null members, such as Salt in an unencrypted file, are left out of the JSON.
            serializer.NullValueHandling = NullValueHandling.Ignore;
            using (StreamWriter sw = new StreamWriter(path))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                serializer.Serialize(writer, data);
            }

            // Only the file name goes in the title, e.g. cfg\relay.json shows as the window title
            // followed by " - relay.json".
            eventAggregator.GetEvent<PrismEvents.UpdateTitle>().Publish(Properties.Resources.WindowTitle + " - " + Path.GetFileName(path));
        }

        /// <summary>
        /// Loads a settings file into the form and returns whether it succeeded. An empty file or
        /// JSON null gives no data and returns false. An encrypted key is decrypted with a key
        /// derived from Password and the stored salt; an empty result or any exception there shows
        /// the incorrect-password message and resets the title. Key name and relay name are
        /// assigned only after the key is read. Unreadable files and bad JSON are caught, written
        /// to the console and return false.
        /// </summary>
        private bool Open(string path)
        {
            try
            {
                Elretra.Tools.Helpers.Wcf.AzureRelay.AzureRelayData data;
                using (StreamReader reader = File.OpenText(path))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    data = (Elretra.Tools.Helpers.Wcf.AzureRelay.AzureRelayData)serializer.Deserialize(reader, typeof(Elretra.Tools.Helpers.Wcf.AzureRelay.AzureRelayData));
                    if (data is null)
                    {
                        return false;
                    }
                }

                if (data.Encrypted)
                {
                    try
                    {
                        Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(Password, data.Salt);
                        Key = PCmover.Tools.Encryptor.Decrypt(data.Key, pdb.GetBytes(32));
                        if (string.IsNullOrEmpty(Key))
                        {
                            MessageBox.Show(Properties.Resources.PasswordIncorrect);
                            eventAggregator.GetEvent<PrismEvents.UpdateTitle>().Publish(Properties.Resources.WindowTitle);
                            return false;
                        }
                    }
                    catch
                    {
                        MessageBox.Show(Properties.Resources.PasswordIncorrect);
                        eventAggregator.GetEvent<PrismEvents.UpdateTitle>().Publish(Properties.Resources.WindowTitle);
                        return false;
                    }
                }
                else
                {
                    Key = data.Key;
                }

                KeyName = data.KeyName;
                RelayName = data.RelayName;
                eventAggregator.GetEvent<PrismEvents.UpdateTitle>().Publish(Properties.Resources.WindowTitle + " - " + Path.GetFileName(path));
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Restarts the service only if it is running: stop, wait up to five seconds for Stopped,
        /// then start. A timeout shows an error and skips the start; any other failure, such as the
        /// service not being installed, ends the method without a message.
        /// </summary>
        void RestartService()
        {
            const string serviceName = "PcmoverUnifiedService";
            try
            {
                using (ServiceController svcController = new ServiceController(serviceName))
                {
                    try
                    {
                        if (svcController.Status == ServiceControllerStatus.Running)
                        {
                            svcController.Stop();
                            svcController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(5));
                            svcController.Start();
                        }
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        MessageBox.Show(Properties.Resources.Error_ServiceDidntStop, Properties.Resources.ERROR);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
