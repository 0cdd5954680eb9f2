/*
 * Opens, validates and saves one policy file for an editor with two tab pages. A file chosen in
 * the file explorer arrives through the FilePicked event, and OnFilePicked loads it and checks its
 * version, type and signature. It then keeps a clone as the saved baseline, registers the policy
 * in the container and navigates both tab views with the file's path. Tab edits raise
 * SetIsSaveable, which makes the Save command re-run CanOnSavePolicyCommand; that method compares
 * the live policy with the baseline and stores the result in IsSavable. Save and Save As both pass
 * VerifySettings first and reset the baseline after writing.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Unity;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.UiEvents;
using Elretra.Tools.Popups;
using PopupEvents = Elretra.Tools.Popups.PopupEvents;
using PolicyEditorModule.Properties;
using System.Resources;
using PCmover;
using System.IO;
using System.ComponentModel;
using PCmover.Tools;
using Microsoft.Win32;
using System.Xaml;
using System.Windows.Controls;
using System.Xml.Serialization;
using PCmover.Infrastructure;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace PolicyEditorModule.ViewModels
{
    /// <summary>
    /// Policy Editor ViewModel
    /// 
    /// Manages navigation to UIPolicyView and EnginePolicyView.
    /// </summary>
    public class PolicyEditorViewModel : BindableBase
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IRegionManager regionManager;
        private readonly IUnityContainer container;

        DefaultPolicy policy; // current opened policy file contents
        DefaultPolicy _SavedPolicy; // current saved policy file contents to compare policy has been changed
        PolicyFileName policyFileName; // current opened policy file

        string _FileName;
        /// <summary>
        /// Bound to the View to show title details
        /// </summary>
        public string FileName
        {
            get { return _FileName; } private set { SetProperty(ref _FileName, value); }
        }

        /// <summary>
        /// Index of the active tab; OnFilePicked sets it to 0 after each successful load so the
        /// first tab shows.
        /// </summary>
        int _SelectedTabIndex;
        public int SelectedTabIndex
        {
            get { return _SelectedTabIndex; }
            set { SetProperty(ref _SelectedTabIndex, value); }
        }

        /// <summary>
        /// Dirty flag, written as a side effect of CanOnSavePolicyCommand and cleared after each
        /// load or Save As; OnFilePicked reads it to decide whether to offer saving before
        /// switching files.
        /// </summary>
        bool _IsSavable;
        public bool IsSavable
        {
            get { return _IsSavable; }
            private set { SetProperty(ref _IsSavable, value); }
        }

        bool _IsEditorVisibe;
        public bool IsEditorVisible
        {
            get { return _IsEditorVisibe; }
            private set { SetProperty(ref _IsEditorVisibe, value); }
        }

        public PolicyEditorViewModel(IEventAggregator eventAggregator, IRegionManager regionManager, IUnityContainer container)
        {
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.container = container;

            eventAggregator.GetEvent<FilePicked>().Subscribe((policyFileName)=>OnFilePicked(policyFileName));
            eventAggregator.GetEvent<SetIsSaveable>().Subscribe(() => OnSetIsSaveable());

            // Save wraps the async save method so a command can run it; Save As is enabled
            // whenever a policy is loaded.
            this.OnSavePolicy = new DelegateCommand(async () => await this.OnSavePolicyCommand(), this.CanOnSavePolicyCommand);
            this.OnSaveAsPolicy = new DelegateCommand(this.OnSaveAsPolicyCommand, this.CanOnSaveAsPolicyCommand);

            IsSavable = false;
        }
        private void OnSetIsSaveable()
        {
            // Raising CanExecuteChanged makes the command query CanOnSavePolicyCommand, which is
            // where IsSavable is actually recomputed.
            OnSavePolicy.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Event to notify FilePicked by Policy File Explorer, either opening from "Open" button or reloading current policy-file by F5
        /// </summary>
        /// <param name="policyFileName"></param>
        private async void OnFilePicked(PolicyFileName policyFileName)
        {
            // A null pick clears the title and hides the editor without touching the loaded policy
            // or the dirty flag.
            if(policyFileName == null)
            {
                FileName = string.Empty;
                IsEditorVisible = false;
                return;
            }

            IsEditorVisible = true;

            // We need to resolve changed things before open another file
            if(IsSavable)
            {
                // No discards the old edits, since the load below replaces policy and the
                // baseline. If VerifySettings rejects the old policy, the save returns after its
                // message and loading still continues.
                var result = await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.PolicyNotSavedMsg, Resources.PolicyNotSavedHdr, PopupEvents.MBType.YesNo, MessageBoxImage.Question);
                if(result == MessageBoxResult.Yes)
                {
                    // Awaited, so its settings dialogs are answered and the old policy is written to
                    // the old path before the next file loads below.
                    await OnSavePolicyCommand();
                }
            }

            // Stored before the load is tried, so a failed load still leaves this as the current
            // file.
            this.policyFileName = policyFileName;
            try
            {
                policy = DefaultPolicy.Load(policyFileName.FilePath);

                // Check if we couldn't load for some reason
                if (policy == null)
                {
                    string msg = string.Format(Resources.ErrorCantOpenFormat, policyFileName.FileName);
                    throw new InvalidPolicyFormatException(msg);
                }

                // Validate the version
                // Load policy version from PCmover resx
                System.Resources.ResourceManager rm = new System.Resources.ResourceManager(typeof(PCmover.Infrastructure.Properties.Resources));
                // The required version comes from the PolicyVersion resource string; a non-numeric
                // value makes Convert.ToInt32 throw, which the catch below shows as an error.
                int RequiredVersion = System.Convert.ToInt32(rm.GetString("PolicyVersion"));

                // Any mismatch, higher or lower, is rejected.
                if (policy.PolicyVersion != RequiredVersion)
                {
                    throw new InvalidPolicyVersionException(Resources.ErrorCantOpenVersion);
                }

                DefaultPolicy.DefaultType current = DefaultPolicy.DefaultType.Migration; // initialize to something that it couldn't be

                // With current fixed to Recording, the check below rejects only files whose
                // PolicyType is Migration; other types pass.
                current = DefaultPolicy.DefaultType.Recording; // Are we editing a Recording profile?

                // Validate the type
                if ((policy.PolicyType == DefaultPolicy.DefaultType.Migration) && (current == DefaultPolicy.DefaultType.Recording)
                || (policy.PolicyType == DefaultPolicy.DefaultType.Recording) && (current == DefaultPolicy.DefaultType.Migration))
                {
                    // A rejected file clears the title, hides the editor and drops the policy, and
                    // both commands re-query so Save and Save As become disabled.
                    FileName = string.Empty;
                    IsEditorVisible = false;
                    policy = null;
                    IsSavable = false;
                    OnSavePolicy.RaiseCanExecuteChanged();
                    OnSaveAsPolicy.RaiseCanExecuteChanged();
                    await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.ErrorCantOpenType, Resources.ERROR, PopupEvents.MBType.OK, MessageBoxImage.Warning);
                    return;
                }

                // Validate the signature
                if (DefaultPolicy.EnforceSignedPolicy)
                {
                    // When signing is enforced, a file is refused unless its signature was
                    // verified at load and CanSign also returns true.
                    if(!policy.SignatureVerified || !policy.CanSign())
                    {
                        FileName = string.Empty;
                        IsEditorVisible = false;
                        policy = null;
                        IsSavable = false;
                        OnSavePolicy.RaiseCanExecuteChanged();
                        OnSaveAsPolicy.RaiseCanExecuteChanged();
                        await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.ErrorCantOpenSignature, Resources.ERROR, PopupEvents.MBType.OK, MessageBoxImage.Warning);
                        return;
                    }
                }

                // Set state
                OnSaveAsPolicy.RaiseCanExecuteChanged();
                FileName = policyFileName.FileName;
                // The clone is the baseline for the dirty check, so it is taken before either tab
                // can edit policy.
                _SavedPolicy = policy.Clone();
                // Later resolutions of DefaultPolicy from the container return this same object.
                container.RegisterInstance(policy);

                // Requst navigation to tab pages - UIPolicyViewModel and EnginePolicyVieModel
                NavigationParameters p = new NavigationParameters();
                // Both views receive the path as the FilePath parameter, which
                // PolicyViewModelBase.OnNavigatedTo reads.
                p.Add("FilePath", policyFileName.FilePath);
                regionManager.RequestNavigate("PolicyEditorTabRegion", "UIPolicyView", p);
                regionManager.RequestNavigate("PolicyEditorTabRegion", "EnginePolicyView", p);

                SelectedTabIndex = 0; // activate the First Tab

                // Notify so other Views can receive this event
                eventAggregator.GetEvent<PolicyUpdated>().Publish(policy);

                // Cleared after navigation and publishing, so a freshly opened file starts out
                // unchanged.
                IsSavable = false;

                OnSavePolicy.RaiseCanExecuteChanged();
            }
            catch (Exception e)
            {
                // Every failure in the steps above, including the format and version exceptions
                // thrown there, ends here: its message is shown, the editor is hidden and both
                // commands are disabled.
                await WPFMessageBox.ShowDialogAsync(container, eventAggregator, e.Message, Resources.ERROR, PopupEvents.MBType.OK, MessageBoxImage.None);
                policy = null;
                IsEditorVisible = false;
                IsSavable = false;
                OnSavePolicy.RaiseCanExecuteChanged();
                OnSaveAsPolicy.RaiseCanExecuteChanged();
            }

        }

        

        public DelegateCommand OnSavePolicy { get; private set; }

        private bool CanOnSavePolicyCommand()
        {
            // Without a loaded policy or a baseline there is nothing to compare, so Save stays
            // disabled.
            if (policy == null || _SavedPolicy == null) return false;

            // We do need to clone and replace the encrypted because of changed wether or not license password is set.
            if (policy.licensePagePolicy?.LpSerialNumber?.Length > 40
                || (policy.enginePolicy?.Connection?.File?.VanPassword?.Value?.Length > 40
                || (!string.IsNullOrEmpty(policy.enginePolicy.Connection.File.AWSSettings.Secret.Value))
                || (!string.IsNullOrEmpty(policy.enginePolicy.Connection.File.AzureSettings.AccessKey.Value))
                || (!string.IsNullOrEmpty(policy.enginePolicy.Connection.File.GCSSettings.ServiceAccount.Value))
                || (!string.IsNullOrEmpty(policy.enginePolicy.Connection.File.GCSSettings.ClientSecret.Value))))
            {
                // Secret fields are compared in decrypted form: clones of the live policy and of
                // the baseline get their secrets decrypted, while the stored objects keep their
                // encrypted values.
                var clone = policy?.Clone();
                if(clone != null)
                {
                    clone.licensePagePolicy.LpSerialNumber = Encryptor.Decrypt(clone.licensePagePolicy.LpSerialNumber, policy.enginePolicy.UseFips);
                    clone.enginePolicy.Connection.File.VanPassword.Value = Encryptor.Decrypt(clone.enginePolicy.Connection.File.VanPassword.Value, policy.enginePolicy.UseFips);
                    clone.enginePolicy.Connection.File.AWSSettings.Secret.Value = Encryptor.Decrypt(clone.enginePolicy.Connection.File.AWSSettings.Secret.Value, clone.enginePolicy.Connection.File.AWSSettings.Secret.fips);
                    clone.enginePolicy.Connection.File.AzureSettings.AccessKey.Value = Encryptor.Decrypt(clone.enginePolicy.Connection.File.AzureSettings.AccessKey.Value, clone.enginePolicy.Connection.File.AzureSettings.AccessKey.fips);
                    clone.enginePolicy.Connection.File.GCSSettings.ServiceAccount.Value = Encryptor.Decrypt(clone.enginePolicy.Connection.File.GCSSettings.ServiceAccount.Value, clone.enginePolicy.Connection.File.GCSSettings.ServiceAccount.fips);
                    clone.enginePolicy.Connection.File.GCSSettings.ClientSecret.Value = Encryptor.Decrypt(clone.enginePolicy.Connection.File.GCSSettings.ClientSecret.Value, clone.enginePolicy.Connection.File.GCSSettings.ClientSecret.fips);
                }
                var obj = _SavedPolicy.Clone();
                obj.licensePagePolicy.LpSerialNumber = Encryptor.Decrypt(obj.licensePagePolicy.LpSerialNumber, policy.enginePolicy.UseFips);
                obj.enginePolicy.Connection.File.VanPassword.Value = Encryptor.Decrypt(obj.enginePolicy.Connection.File.VanPassword.Value, policy.enginePolicy.UseFips);
                obj.enginePolicy.Connection.File.AWSSettings.Secret.Value = Encryptor.Decrypt(obj.enginePolicy.Connection.File.AWSSettings.Secret.Value, clone.enginePolicy.Connection.File.AWSSettings.Secret.fips);
                obj.enginePolicy.Connection.File.AzureSettings.AccessKey.Value = Encryptor.Decrypt(obj.enginePolicy.Connection.File.AzureSettings.AccessKey.Value, clone.enginePolicy.Connection.File.AzureSettings.AccessKey.fips);
                obj.enginePolicy.Connection.File.GCSSettings.ServiceAccount.Value = Encryptor.Decrypt(obj.enginePolicy.Connection.File.GCSSettings.ServiceAccount.Value, clone.enginePolicy.Connection.File.GCSSettings.ServiceAccount.fips);
                obj.enginePolicy.Connection.File.GCSSettings.ClientSecret.Value = Encryptor.Decrypt(obj.enginePolicy.Connection.File.GCSSettings.ClientSecret.Value, clone.enginePolicy.Connection.File.GCSSettings.ClientSecret.fips);
                // XmlCompare.Changed decides the dirty state from the two decrypted clones.
                IsSavable = XmlCompare.Changed(clone, obj);
                clone = null;
                obj = null;
            }
            else
            { 
                // No secret field matched the test above, so the live policy is compared with the
                // baseline directly.
                IsSavable = XmlCompare.Changed(policy, _SavedPolicy);
            }

            // Every query publishes the result, so listeners hear the dirty state each time the
            // Save command re-evaluates.
            eventAggregator.GetEvent<IsSaveableChanged>().Publish(IsSavable);
            return IsSavable;
        }

        private async Task OnSavePolicyCommand()
        {
            // A failed check has already shown its own message, and the file is left unwritten.
            if (!await VerifySettings(false)) return;

            // Writes back to the currently opened path; replacing the baseline and re-querying the
            // command then clears IsSavable.
            policy.WriteProfile(policyFileName.FilePath);
            _SavedPolicy = policy.Clone();

            OnSavePolicy.RaiseCanExecuteChanged();
        }
        

        public DelegateCommand OnSaveAsPolicy { get; private set; }

        /// <summary>
        /// OnSaveASPolicy: Command can run only if policy is not null.
        /// </summary>
        /// <returns></returns>
        private bool CanOnSaveAsPolicyCommand()
        {
            return policy != null;
        }

        /// <summary>
        /// Save OnSaveASPolicy: Allow user to specify if they choose save policy.
        /// </summary>
        private async void OnSaveAsPolicyCommand()
        {
            // Save As skips the reserved-name check in VerifySettings; the dialog's own handler
            // enforces it instead.
            if (!await VerifySettings(true)) return;


            // PublishPath is cleared before the dialog, which starts in the folder of PolicyPath.
            policy.PublishPath = string.Empty;
            Publish(policy.PolicyPath);
        }

        /// <summary>
        /// Publish the current policy
        /// </summary>
        private void Publish(string path)
        {
            // Writing happens inside the dialog's FileOk handler, so all saving work is done
            // before ShowDialog returns.
            SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.AddExtension = true;
            dialog.Filter = Resources.PEPublishFilter + " (*.pol)|*.pol";
            dialog.Title = Resources.PEPublishTitle;
            dialog.InitialDirectory = Path.GetDirectoryName(path);
            // A current name of recordedprofile.pol in any case starts the dialog with an empty
            // name; any other name, for example Office.pol, is offered as it is.
            dialog.FileName = Path.GetFileName(path).ToLower() == "recordedprofile.pol" ? string.Empty : Path.GetFileName(path);
            dialog.FileOk += (sender, args) =>
            {
                // The reserved name is refused here as well, and nothing is written; the message
                // call is not awaited.
                if(Path.GetFileName(dialog.FileName).ToLower() == "recordedprofile.pol")
                {
                    WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.FilenameDisallowedError, Resources.FilenameDisallowedErrorTitle, PopupEvents.MBType.OK, MessageBoxImage.Stop);
                }
                else
                {
                    // Writes to the chosen path and resets the baseline; policyFileName and the
                    // shown title keep the previously opened file.
                    policy.WriteProfile(dialog.FileName);
                    _SavedPolicy = policy.Clone();

                    IsSavable = false;
                    OnSavePolicy.RaiseCanExecuteChanged();

                    try
                    {
                        // RefreshPolicies carries the new path, and any exception raised while
                        // publishing it is ignored.
                        eventAggregator.GetEvent<RefreshPolicies>().Publish(dialog.FileName);
                    }
                    catch (Exception)
                    {
                    }
                }
            };

            dialog.ShowDialog();
        }

        /// <summary>
        /// Verify setting in policies
        /// </summary>
        /// <returns></returns>
        private async Task<bool> VerifySettings(bool SaveAs)
        {

            // Purging runs first so that only the selected provider's fields are validated below;
            // it changes policy even if a later check fails.
            PurgeUnusedCloudSettings();

            if (!string.IsNullOrEmpty(policy.enginePolicy.Connection.File.AWSSettings.Bucket))
            {
                string bucket = policy.enginePolicy.Connection.File.AWSSettings.Bucket;
                // AWS bucket names must have 3 to 64 characters: a lowercase letter or digit, then
                // 2 to 63 lowercase letters, digits, dots or hyphens. For example, "ab" fails and
                // "my.bucket-1" passes.
                if (!Regex.IsMatch(bucket, "^[a-z0-9][a-z0-9.-]{2,63}$"))
                {
                    string msg = string.Format(Resources.CloudValidationError, Resources.CloudProvider_AWS);
                    await WPFMessageBox.ShowDialogAsync(container, eventAggregator, msg, Resources.ERROR, PopupEvents.MBType.OK, MessageBoxImage.Stop);
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(policy.enginePolicy.Connection.File.GCSSettings.Bucket))
            {
                string bucket = policy.enginePolicy.Connection.File.GCSSettings.Bucket;
                // The GCS rule is the same as for AWS, except that underscores are also allowed
                // after the first character.
                if (!Regex.IsMatch(bucket, "^[a-z0-9][a-z0-9._-]{2,63}$"))
                {
                    string msg = string.Format(Resources.CloudValidationError, Resources.CloudProvider_GCS);
                    await WPFMessageBox.ShowDialogAsync(container, eventAggregator, msg, Resources.ERROR, PopupEvents.MBType.OK, MessageBoxImage.Stop);
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(policy.enginePolicy.Connection.File.AzureSettings.StorageAccount))
            {
                string sa = policy.enginePolicy.Connection.File.AzureSettings.StorageAccount;
                // The storage account needs 3 to 25 characters from the same set as the AWS
                // bucket.
                if (!Regex.IsMatch(sa, "^[a-z0-9][a-z0-9.-]{2,24}$"))
                {
                    string msg = string.Format(Resources.CloudValidationError, Resources.CloudProvider_Azure);
                    await WPFMessageBox.ShowDialogAsync(container, eventAggregator, msg, Resources.ERROR, PopupEvents.MBType.OK, MessageBoxImage.Stop);
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(policy.enginePolicy.Connection.File.AzureSettings.Container))
            {
                string containerName = policy.enginePolicy.Connection.File.AzureSettings.Container;
                // The container needs 3 to 64 characters of lowercase letters, digits and hyphens,
                // with no dots.
                if (!Regex.IsMatch(containerName, "^[a-z0-9][a-z0-9-]{2,63}$"))
                {
                    string msg = string.Format(Resources.CloudValidationError, Resources.CloudProvider_Azure);
                    await WPFMessageBox.ShowDialogAsync(container, eventAggregator, msg, Resources.ERROR, PopupEvents.MBType.OK, MessageBoxImage.Stop);
                    return false;
                }
            }

            // A plain Save to a file named recordedprofile.pol is refused; Save As passes here and
            // has its name checked in the dialog.
            if (policyFileName.FileName.ToLower() == "recordedprofile.pol" && !SaveAs)
            {
                await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.FilenameDisallowedError, Resources.FilenameDisallowedErrorTitle, PopupEvents.MBType.OK, MessageBoxImage.Stop);
                return false;
            }

            // First check for policy file path
            if (string.IsNullOrEmpty(policyFileName?.FilePath))
            {
                await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.FileNoExists, Resources.ERROR, PopupEvents.MBType.OK, MessageBoxImage.Stop);
                return false;
            }
            // Next check for valid policy signature
            if (DefaultPolicy.EnforceSignedPolicy && !DefaultPolicy.VerifyPolicySignature(policy.PolicyPath))
            {
                // The signature is verified on the file at PolicyPath, not on the edits held in
                // memory.
                await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.ErrorInvalidCertificate, Resources.ERROR, PopupEvents.MBType.OK, MessageBoxImage.Stop);
                return false;
            }
            // Check for SSL settings when customer CA file location is not specified
            SSLFlags SslFlags = policy.enginePolicy.Connection.Network.Settings.SSLFlags;
            // When the flag requiring the client CA mark is set, a customer CA file must also be
            // named.
            if (SslFlags.HasFlag(SSLFlags.SSLFlagMarkCACertFromClientRequired) && string.IsNullOrWhiteSpace(policy.enginePolicy.Connection.Network.CustomerCA.File))
            {
                await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.CustomerCARequired, Resources.ERROR, PopupEvents.MBType.OK, MessageBoxImage.Stop);
                return false;
            }
            // Check VanPassword length
            if (!string.IsNullOrEmpty(policy.enginePolicy.Connection.File.VanPassword.Value))
            {
                // Length is measured on the decrypted password: 8 to 255 characters pass, so 7
                // fails and 8 passes.
                var deccrypted = Encryptor.Decrypt(policy.enginePolicy.Connection.File.VanPassword.Value, policy.enginePolicy.UseFips);

                int pwLength = deccrypted.Length;
                if (pwLength < 8 || pwLength > 255)
                {
                    await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.ErrorVanPasswordLength, Resources.ERROR, PopupEvents.MBType.OK, MessageBoxImage.Stop);
                    return false;
                }
            }
            if (policy.enginePolicy.Connection.File.Settings.Encrypt)
            {
                PCmover.Infrastructure.EnginePolicy.ConnectionPolicy.FilesBased.FileVanPassword pw = policy.enginePolicy.Connection.File.VanPassword;
                if (string.IsNullOrEmpty(pw.Value))
                {
                    // With encryption on, an empty password is accepted only when its Modify flag
                    // is set.
                    if (pw.Modify == false)
                    {
                        await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Resources.EngConVanPasswordSettingError, Resources.ERROR, PopupEvents.MBType.OK, MessageBoxImage.Stop);
                        return false;
                    }
                }
            }

            // All checks passed, so the caller may write the file.
            return true;
        }

        /// <summary>
        /// Remove all but accepted cloud-based setting because only one cloud based storage can be used. 
        /// </summary>
        private void PurgeUnusedCloudSettings()
        {
            // For each known provider, the other two are reset through InitCloudSettings; any
            // other value, null included, passes an empty string instead.
            switch (policy.enginePolicy.Connection.File.Settings.CloudBased)
            {
                case "AWS":
                    policy.InitCloudSettings("Azure");
                    policy.InitCloudSettings("GCS");
                    break;
                case "GCS":
                    policy.InitCloudSettings("AWS");
                    policy.InitCloudSettings("Azure");
                    break;
                case "Azure":
                    policy.InitCloudSettings("GCS");
                    policy.InitCloudSettings("AWS");
                    break;
                default:
                    policy.InitCloudSettings("");
                    break;
            }
        }
    }
}
