/*
 * Backs the policy list view. It builds the list of .pol files from the folders named in the
 * user-level PolicyPath environment variable, keeps that list current with one FileSystemWatcher
 * per folder, and filters it by a wildcard search. Selecting, creating or opening a file publishes
 * FilePicked through the event aggregator, and a RefreshPolicies event reloads the list and
 * selects the published path. Two popups keep their state here: IsPopupOpen with FileName and
 * CertList for a new policy, and IsFolderPopupOpen with FolderName and FolderError for adding a
 * search folder. Code that writes or deletes files itself pauses the watchers with SetWatch(false)
 * and resumes them afterwards, so its own changes are not reported back into Files.
 */
using Prism.Commands;
using Unity;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Data;
using TransferManager.Infrastructure;
using PolicyListModule.ViewModels;
using System.Collections.ObjectModel;
using System.IO;
using System.Diagnostics;
using System.Windows;
using Microsoft.Win32;
using System.Xml.Linq;
using Elretra.Tools.Popups;
using PCmover.Infrastructure;
using PcmBrandUI;

namespace PolicyListModule.ViewModels
{
    public class PolicyListViewModel : BindableBase
    {

        private readonly IUnityContainer container;
        private readonly IEventAggregator eventAggregator;
        private readonly IRegionManager regionManager;

        public PolicyListViewModel(IUnityContainer container, IEventAggregator eventAggregator, IRegionManager regionManager)
        {
            this.container = container;
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            // _Path is a field initializer, so it is already set when this runs; the default
            // policy folder is created before anything reads or writes it.
            if (!Directory.Exists(_Path)) Directory.CreateDirectory(_Path);

            // The variable is read at user scope and seeded with the default folder when unset.
            // GetDirectoryName only strips the trailing backslash, e.g. C:\Data\ becomes C:\Data.
            // No watcher is started in this branch.
            string current = Environment.GetEnvironmentVariable("PolicyPath", EnvironmentVariableTarget.User);
            if (current == null)
            {
                string NewPolicyPath = Path.GetDirectoryName(_Path);
                Environment.SetEnvironmentVariable("PolicyPath", NewPolicyPath, EnvironmentVariableTarget.User);
            }

            if (current != null)
            {
                // Each listed folder gets its own watcher; Watch skips folders that are invalid or
                // missing.
                string[] paths = current.Split(Path.PathSeparator);
                foreach (var p in paths)
                {
                    Watch(p);
                }
            }

            // GetPolicies reads the variable again, so it also sees a value seeded above; it fills
            // Files and FilterRulesListView.
            GetPolicies();


            OnNewPolicy = new DelegateCommand(OnNewPolicyCommand);
            OnOpenFile = new DelegateCommand(OnOpenFileCommand);
            OnOK = new DelegateCommand(OnOKCommand);
            OnCancel = new DelegateCommand(OnCancelCommand);
            // Delete takes the PolicyFileName to remove as its parameter. Open Location is enabled
            // only while a file is selected, and the CurrentSelectedFile setter re-evaluates it.
            OnDeleteFile = new DelegateCommand<PolicyFileName>(OnDeleteFileCommand, CanOnDeleteFileCommand);
            OnOpenLocation = new DelegateCommand(OnOpenLocationCommand, CanOnOpenLocationCommand);
            OnAddFolder = new DelegateCommand(OnAddFolderCommand);
            OnBrowse = new DelegateCommand(OnBrowseCommand);
            OnFolderOK = new DelegateCommand(OnFolderOKCommandAsync);
            OnFolderCancel = new DelegateCommand(OnFolderCancelCommand);

            // RefreshPolicies carries a file path. Handling it on the UI thread lets
            // OnRefreshPolicyList change Files and show dialogs directly.
            eventAggregator.GetEvent<TransferManager.Infrastructure.UiEvents.RefreshPolicies>().Subscribe(OnRefreshPolicyList, ThreadOption.UIThread);

            IsFolderPopupOpen = false;
            FolderError = "";
        }

        /// <summary>
        /// Default view over the current Files instance; GetPolicies replaces it whenever it
        /// replaces Files, and the search filter is installed on it.
        /// </summary>
        public ICollectionView FilterRulesListView { get; private set; }
        /// <summary>
        /// Default folder for new policies under the user's local application data, ending with a
        /// backslash.
        /// </summary>
        private readonly string _Path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\Elretra\PCmover\";
        /// <summary>
        /// Every active watcher, so SetWatch can pause and resume them together; entries are only
        /// ever added.
        /// </summary>
        private readonly System.Collections.Generic.List<System.IO.FileSystemWatcher> watchers = new System.Collections.Generic.List<System.IO.FileSystemWatcher>();

        private ObservableCollection<PolicyFileName> _Files;
        /// <summary>
        /// GetPolicies replaces this collection as a whole, while the commands and watcher handlers
        /// edit it in place; edits coming from watcher threads go through the dispatcher.
        /// </summary>
        public ObservableCollection<PolicyFileName> Files
        {
            get { return _Files; }
            private set { SetProperty(ref _Files, value); }
        }

        private PolicyFileName _CurrentSelectedFile;
        public PolicyFileName CurrentSelectedFile
        {
            get { return _CurrentSelectedFile; }
            set
            {
                // A null from the binding is ignored, so the selection can't be cleared this way;
                // the delete command publishes FilePicked with null itself when the list empties.
                if (value == null) return;
                SetProperty(ref _CurrentSelectedFile, value);
                // Published on every non-null set, even when SetProperty finds the value
                // unchanged.
                eventAggregator.GetEvent<TransferManager.Infrastructure.UiEvents.FilePicked>().Publish(_CurrentSelectedFile);
                OnOpenLocation.RaiseCanExecuteChanged();
            }
        }

        private bool _IsPopupOpen;
        public bool IsPopupOpen
        {
            get { return _IsPopupOpen; }
            set
            {
                SetProperty(ref _IsPopupOpen, value);
            }
        }

        private bool _IsFolderPopupOpen;

        public bool IsFolderPopupOpen
        {
            get { return _IsFolderPopupOpen; }
            set
            {
                SetProperty(ref _IsFolderPopupOpen, value);
            }
        }

        /// <summary>
        /// Certificates offered in the new-policy popup; filled only when signing is enforced.
        /// </summary>
        private ObservableCollection<Cert> _CertList;
        public ObservableCollection<Cert> CertList
        {
            get { return _CertList; }
            set
            {
                SetProperty(ref _CertList, value);
            }
        }
        private Cert _SelectedCert;
        public Cert SelectedCert
        {
            get { return _SelectedCert; }
            set
            {
                SetProperty(ref _SelectedCert, value);
            }
        }
        private string _FileName;
        public string FileName
        {
            get { return _FileName; }
            set
            {
                SetProperty(ref _FileName, value);
            }
        }
        private string _FolderName;
        public string FolderName
        {
            get { return _FolderName; }
            set
            {
                SetProperty(ref _FolderName, value);
            }
        }

        private string _SearchText;
        public string SearchText
        {
            get
            {
                return _SearchText;
            }
            set
            {
                SetProperty(ref _SearchText, value);
                // The filter is rebuilt on each change and reads the field when it runs.
                // Re-setting SearchText, as GetPolicies does, therefore installs it on a fresh
                // view.
                FilterRulesListView.Filter =
                  (item) =>
                  {
                      PolicyFileName pfname = item as PolicyFileName;
                      if (pfname == null) return false;
                      // Wildcards become a regex: the text is escaped, then the escaped * and ?
                      // turn into .* and a single dot. For example, "ab*c?" gives "ab.*c.", which
                      // matches "xabYYcZ.pol" case-insensitively because the pattern isn't
                      // anchored.
                      System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(
                        System.Text.RegularExpressions.Regex.Escape(_SearchText)
                                   .Replace(@"\*", ".*")
                                   .Replace(@"\?", "."),
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                      // Only the file name is matched, not its folder.
                      return r.IsMatch(pfname.FileName);
                  };
            }
        }

        private string _FolderError;
        public string FolderError
        {
            get => _FolderError;
            private set => SetProperty(ref _FolderError, value);

        }

        public bool EnforceSignedPolicy
        {
            // Read from a resource string. Convert.ToBoolean accepts "True" or "False" in any case
            // and throws FormatException for other text.
            get => (Convert.ToBoolean(PcmBrandUI.Properties.Resources.Feature_EnforceSignedPolicy));
        }

        /// <summary>
        /// Row for the certificate picker: the certificate plus its simple name and issuer for
        /// display; OnOK hands DisplayName to DefaultPolicy.
        /// </summary>
        public class Cert { 
            public string DisplayName { get; set; }
            public string Info { get; set; }
            public X509Certificate2 Certificate { get; set; }
        }
        public DelegateCommand OnNewPolicy { get; private set; }

        private void OnNewPolicyCommand()
        {
            //This is where the user will go to select or create a new policy file
            if(EnforceSignedPolicy)
            { 
                // A fresh collection each time the popup opens, so it reflects what
                // SignPolicy.GetCertList returns at that moment.
                CertList = new ObservableCollection<PolicyListViewModel.Cert>();
                foreach (X509Certificate2 c in SignPolicy.GetCertList())
                {
                    CertList.Add(new Cert { DisplayName = c.GetNameInfo(X509NameType.SimpleName, false), Info = c.Issuer, Certificate = c });
                }
            }

            IsPopupOpen = true;
        }


        public DelegateCommand OnOpenFile { get; private set; }
        private void OnOpenFileCommand()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            // Starts in the default policy folder, and the dialog only accepts existing .pol
            // files.
            ofd.InitialDirectory = Path.GetDirectoryName(_Path);
            ofd.Filter = "pol files (*.pol)|*.pol";
            ofd.CheckFileExists = true;

            //Open the open file dialog so the user specifies where the file is
            bool? DiaglogResult = ofd.ShowDialog();

            if (DiaglogResult == true)
            {
                //If there was a result from the dialog, pass this out to the app to open the file
                eventAggregator.GetEvent<TransferManager.Infrastructure.UiEvents.FilePicked>().Publish(new PolicyFileName(ofd.FileName));
            }

            //Else Do Nothing
        }

        public DelegateCommand OnOK { get; private set; }
        /// <summary>
        /// async void so the command can await its message boxes. The checks run in order:
        /// certificate (when enforced), then name, then existence. Each failure shows a box and
        /// returns with the popup still open.
        /// </summary>
        private async void OnOKCommand()
        {
            // Stays empty when signing is not enforced, and the new policy is then written unsigned.
            string certName = string.Empty;

            if(EnforceSignedPolicy)
            { 
                if (SelectedCert == null)
                {
                    await WPFMessageBox.ShowDialogAsync(container, eventAggregator, global::PolicyListModule.Properties.Resources.SelectCertificate, global::PolicyListModule.Properties.Resources.CertRequired, PopupEvents.MBType.OK, MessageBoxImage.Hand, MessageBoxResult.None);
                    return;
                }
                certName = SelectedCert.DisplayName;
            }

            // A usable name is non-empty and has no invalid file-name characters, so it can't
            // carry a folder separator.
            if (!string.IsNullOrEmpty(FileName) && FileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) == -1)
            {
                // The check is case-sensitive: "Plan" becomes "Plan.pol", while "Plan.POL" becomes
                // "Plan.POL.pol".
                if (!FileName.EndsWith(".pol")) FileName += ".pol";
                // New files always go to the default folder, whatever other folders PolicyPath
                // lists.
                string file = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\Elretra\PCmover\" + FileName;

                // An existing name is never overwritten; the user gets an error instead.
                if (!System.IO.File.Exists(file)) //Check if the file already exists
                {
                    // Watchers are paused while the file is written, so OnFileCreated doesn't add
                    // it as well; it is added to Files explicitly further down.
                    SetWatch(false);
                    DefaultPolicy dp = new DefaultPolicy(DefaultPolicy.DefaultType.Normal, certName);
                    try
                    {
                        // Default settings are filled before CreateProfile writes the file. An
                        // ApplicationException from either call is reported with the signing error
                        // text.
                        dp.sectionAdvancedPolicy.MigModSettings = DefaultPolicy.SectionAdvancedPolicy.GetDefaultMigmodSettings();
                        dp.CreateProfile(file);
                    }
                    catch (ApplicationException)
                    {
                        // The partly written file is removed so that a retry with the same name
                        // isn't blocked by the existence check.
                        System.IO.File.Delete(file);
                        await WPFMessageBox.ShowDialogAsync(container, eventAggregator, global::PolicyListModule.Properties.Resources.ErrorSigningPolicy, global::PolicyListModule.Properties.Resources.ERROR, PopupEvents.MBType.OK, MessageBoxImage.Hand, MessageBoxResult.None);
                        SetWatch(true);
                        return;
                    }
                    // When signing is enforced, a file that fails verification is removed and
                    // reported just like a failed write.
                    if(EnforceSignedPolicy)
                    {
                        //check signature
                        if (!DefaultPolicy.VerifyPolicySignature(file))
                        {
                            System.IO.File.Delete(file);
                            await WPFMessageBox.ShowDialogAsync(container, eventAggregator, global::PolicyListModule.Properties.Resources.ErrorSigningPolicy, global::PolicyListModule.Properties.Resources.ERROR, PopupEvents.MBType.OK, MessageBoxImage.Hand, MessageBoxResult.None);
                            SetWatch(true);
                            return;
                        }
                    }

                    Files.Add(new PolicyFileName(file));

                    this.IsPopupOpen = false;
                    // The new file was appended, so it is the last entry; selecting it publishes
                    // FilePicked for it.
                    CurrentSelectedFile = Files[Files.Count -1];

                    // Resumed only after the list entry exists.
                    SetWatch(true);
                }
                else
                {
                    await WPFMessageBox.ShowDialogAsync(container, eventAggregator, global::PolicyListModule.Properties.Resources.ErrorFileExistsMsg, global::PolicyListModule.Properties.Resources.ErrorFileExistsHdr, PopupEvents.MBType.OK, MessageBoxImage.Hand, MessageBoxResult.None);
                }
            }
            else
            {
                await WPFMessageBox.ShowDialogAsync(container, eventAggregator, global::PolicyListModule.Properties.Resources.ErrorInvalidFileNameMsg, global::PolicyListModule.Properties.Resources.ErrorNeedNameHdr, PopupEvents.MBType.OK, MessageBoxImage.Hand, MessageBoxResult.None);
            }
        }

        public DelegateCommand OnCancel { get; private set; }
        private void OnCancelCommand()
        {
            //Close the popup, nothing should be created
            this.IsPopupOpen = false;
        }


        public DelegateCommand<PolicyFileName> OnDeleteFile { get; private set; }
        /// <summary>
        /// Deletion is always allowed.
        /// </summary>
        private bool CanOnDeleteFileCommand(PolicyFileName FileName)
        {
            return true;
        }
        private async void OnDeleteFileCommand(PolicyFileName policyFileName)
        {
            // The user is asked first; any answer but Yes leaves both the file and the list
            // untouched.
            string message = string.Format(global::PolicyListModule.Properties.Resources.ShouldDelete, policyFileName.FileName);
            var result = await WPFMessageBox.ShowDialogAsync(container, eventAggregator, message, global::PolicyListModule.Properties.Resources.AreYouSure, PopupEvents.MBType.YesNo, MessageBoxImage.Question, MessageBoxResult.None);
            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    try
                    {
                        // Watchers are paused so OnFileDeleted doesn't also try to remove the
                        // entry; the finally block resumes them on every path.
                        SetWatch(false);
                        // The index is taken before removal, because afterwards the next entry
                        // shifts into it. In [A,B,C], deleting B (index 1) selects C, now at 1.
                        // Deleting C (index 2) leaves two entries, so index-1 selects B.
                        int index = Files.IndexOf(policyFileName);

                        Files.Remove(policyFileName);

                        if (policyFileName == CurrentSelectedFile)
                        {
                            // The setter ignores null, so an emptied list is signalled by
                            // publishing FilePicked with null directly.
                            if (Files.Count == 0)
                                eventAggregator.GetEvent<TransferManager.Infrastructure.UiEvents.FilePicked>().Publish(null);
                            else if (Files.Count > index)
                                this.CurrentSelectedFile = Files[index];
                            else
                                this.CurrentSelectedFile = Files[index - 1];
                        }
                        File.Delete(policyFileName.FilePath);
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {

                        // Only I/O and access-denied errors are reported here.
                        await WPFMessageBox.ShowDialogAsync(container, eventAggregator, global::PolicyListModule.Properties.Resources.FileNotDelete, global::PolicyListModule.Properties.Resources.ERROR, PopupEvents.MBType.OK, MessageBoxImage.Hand, MessageBoxResult.None);
                    }
                }
                finally
                {
                    SetWatch(true);
                }
            }
        }

        public DelegateCommand OnOpenLocation { get; private set; }
        private bool CanOnOpenLocationCommand()
        {
            // Uses the field; it stays true once any file has been selected, since the setter
            // never stores null.
            return _CurrentSelectedFile != null;
        }
        private void OnOpenLocationCommand()
        {
            try
            {
                // Process.Start is handed the containing folder path. Any failure, including a
                // folder that no longer exists, shows a plain message box.
                string folder = Path.GetDirectoryName(_CurrentSelectedFile.FilePath);
                Process.Start(folder);
            }
            catch (Exception)
            {

                MessageBox.Show("Unable to open", "Error", MessageBoxButton.OK);

            }
        }
        public DelegateCommand OnAddFolder { get; private set; }
        private void OnAddFolderCommand()
        {
            IsFolderPopupOpen = true;
        }

        public DelegateCommand OnBrowse { get; private set; }
        private void OnBrowseCommand()
        {
            // The WinForms dialog is disposed by the using. FolderName changes only on OK; other
            // results leave the typed text as it was.
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                System.Windows.Forms.DialogResult result = dlg.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    FolderName = dlg.SelectedPath;
                }

            }
        }

        public DelegateCommand OnFolderOK { get; private set; }
        private async void OnFolderOKCommandAsync()
        {
            // Only rooted paths with a directory part pass: "C:\Policies" is accepted, while
            // "Policies" (no root) and "C:\" (no directory part) are rejected.
            if (IsValidFolder(FolderName,true,false,false))
            {
                // A missing folder is created only if the user agrees; answering No returns before
                // the popup closes or the list reloads.
                if(!Directory.Exists(FolderName))
                {
                    string message = string.Format(global::PolicyListModule.Properties.Resources.NoFolder, FolderName);
                    var result = await WPFMessageBox.ShowDialogAsync(container, eventAggregator, message, global::PolicyListModule.Properties.Resources.CreateFolder, PopupEvents.MBType.YesNo, MessageBoxImage.Question, MessageBoxResult.None);
                    if (result == MessageBoxResult.Yes)
                    {
                        Directory.CreateDirectory(FolderName);
                    }
                    else
                        return;//user does not want to create it
                }

                IsFolderPopupOpen = false;
                // Existing entries are matched case-insensitively, so re-adding a listed folder
                // adds neither a second entry nor a second watcher.
                if (!IsPathInSearchList(FolderName))
                {
                    AddFolderToSearchList(FolderName);
                    Watch(FolderName);
                }

                FolderError = string.Empty;
            }
            else
            {
                // Invalid input keeps the popup open and shows the error text.
                FolderError = global::PolicyListModule.Properties.Resources.InvalidFolderName;
            }

            // Reloads after both outcomes, so the files of a newly added folder appear.
            GetPolicies();
        }

        public DelegateCommand OnFolderCancel { get; private set; }
        private void OnFolderCancelCommand()
        {
            IsFolderPopupOpen = false;
            FolderError = string.Empty;
        }

        /// <summary>
        /// Watcher events arrive off the UI thread, so every change to Files is marshalled with
        /// Dispatcher.Invoke because the collection is bound to the view.
        /// </summary>
        private void OnFileRenamed(object sender, RenamedEventArgs e)
        {
            try
            {
                // The entry for the old path is removed. The new path is added only if it isn't
                // listed yet and ends in .pol in any case, so renaming a policy to another
                // extension just removes it.
                var file = Files.FirstOrDefault(x => x.FilePath == e.OldFullPath);
                if (file != null)
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Files.Remove(file);
                    });

                if ((!Files.Any(x => x.FilePath == e.FullPath)) && (e.FullPath.ToLower().EndsWith(".pol")))
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Files.Add(new PolicyFileName(e.FullPath));
                    });

            }
            catch (Exception ex)
            {
                //swallow security exceptions from accessing folders we don't have permissions to
            }
        }
        private void OnFileCreated(object sender, FileSystemEventArgs e)
        {
            try
            {
                // Duplicates are skipped by full path; the watcher's *.pol filter limits which
                // files arrive here.
                if ((!Files.Any(x => x.FilePath == e.FullPath)))
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Files.Add(new PolicyFileName(e.FullPath));
                    });
            }
            catch (Exception ex)
            {
                //swallow security exceptions from accessing folders we don't have permissions to
            }
        }

        private void OnFileDeleted(object sender, FileSystemEventArgs e)
        {
            try
            {
                // Matched by full path; a file that was never listed is ignored.
                var file = Files.FirstOrDefault(x => x.FilePath == e.FullPath);
                if (file != null)
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Files.Remove(file);
                    });
            }
            catch (Exception ex)
            {
                //swallow security exceptions from accessing folders we don't have permissions to
            }
        }

        /// <summary>
        /// Each PolicyPath entry is compared exactly but case-insensitively: "c:\pol" matches
        /// "C:\Pol" but not "C:\Pol\". Returns false when the variable is unset.
        /// </summary>
        private bool IsPathInSearchList(string folder)
        {
            string current = Environment.GetEnvironmentVariable("PolicyPath", EnvironmentVariableTarget.User);
            if (current != null)
            {
                string[] paths = current.Split(Path.PathSeparator);
                foreach (var p in paths)
                {
                    if (string.Compare(p,folder,true) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Appends with the platform path separator, e.g. "C:\A" plus "D:\B" gives "C:\A;D:\B" on
        /// Windows. When the variable is unset, nothing is stored.
        /// </summary>
        private void AddFolderToSearchList(string folder)
        {
            string current = Environment.GetEnvironmentVariable("PolicyPath", EnvironmentVariableTarget.User);
            if (current != null)
            {
                current += Path.PathSeparator;
                current += folder;
                Environment.SetEnvironmentVariable("PolicyPath", current, EnvironmentVariableTarget.User);
            }
        }

        /// <summary>
        /// publishPath is a file path, and its folder is checked against PolicyPath. A missing
        /// folder is added and watched only after a Yes. The list is reloaded either way, and the
        /// published file is selected if it is now listed.
        /// </summary>
        private async void OnRefreshPolicyList(string publishPath)
        {
            string folder = Path.GetDirectoryName(publishPath);
            bool found = IsPathInSearchList(folder);
            if (!found)
            {
                var result = await WPFMessageBox.ShowDialogAsync(container, eventAggregator, global::PolicyListModule.Properties.Resources.AddFolderToList, global::PolicyListModule.Properties.Resources.FolderNotInList, PopupEvents.MBType.YesNo, MessageBoxImage.Question, MessageBoxResult.None);
                if (result == MessageBoxResult.Yes)
                {
                    AddFolderToSearchList(folder);
                    Watch(folder);
                }
            }
            GetPolicies();
            var file = Files.FirstOrDefault(x => x.FilePath == publishPath);
            if (file != null)
            {
                int index = Files.IndexOf(file);
                // Selecting it publishes FilePicked for the refreshed file.
                this.CurrentSelectedFile = Files[index];
            }
        }

        public void GetPolicies()
        {
            // If PolicyPath is unset, Files keeps its previous instance.
            string current = Environment.GetEnvironmentVariable("PolicyPath", EnvironmentVariableTarget.User);
            if (current != null)
            {
                string[] paths = current.Split(Path.PathSeparator);
                // A new collection rather than a Clear, so SetProperty notifies the view of a new
                // Files.
                Files = new ObservableCollection<PolicyFileName>();
                foreach (string path in paths)
                {
                    // Empty entries, as left by a leading, trailing or doubled separator, are
                    // skipped.
                    if (!string.IsNullOrEmpty(path))
                    {
                        try
                        {
                            // Only each folder's top level is read, matching the watchers'
                            // IncludeSubdirectories = false.
                            string[] fileEntries = Directory.GetFiles(path, "*.pol");
                            foreach (string fileName in fileEntries)
                            {
                                Files.Add(new PolicyFileName(fileName));
                            }
                        }
                        catch (Exception x)
                        {
                            //swallow security exception trying to read folder
                        }
                    }
                }
            }
            // The view has to be taken again because Files is a new instance; the old filter stays
            // on the old view.
            FilterRulesListView = CollectionViewSource.GetDefaultView(Files);

            // Re-setting SearchText installs the filter on the new view.
            if (!string.IsNullOrEmpty(_SearchText))
            {
                //force refresh
                SearchText = _SearchText;
            }
        }

        /// <summary>
        /// Only toggles event raising; the watchers are kept and not disposed.
        /// </summary>
        private void SetWatch(bool enable)
        {
            foreach (var w in watchers)
            {
                w.EnableRaisingEvents = enable;
            }
        }
        /// <summary>
        /// Static check for folder input: the path must have a root and a directory part. A file
        /// name is checked only when RequireFileName is set. Paths that make Path throw
        /// ArgumentException return false.
        /// </summary>
        public static bool IsValidFolder(string path, bool RequireDirectory = true, bool IncludeFileName = false, bool RequireFileName = false)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            string fullyQualifiedRootPath = null;
            string myPath = null;
            string myFileName = null;
            try
            {
                fullyQualifiedRootPath = System.IO.Path.GetPathRoot(path);
                myPath = System.IO.Path.GetDirectoryName(path);

                if (IncludeFileName)
                {
                    myFileName = System.IO.Path.GetFileName(path);
                }
            }
            catch (System.ArgumentException)
            {
                return false;
            }

            if (string.IsNullOrEmpty(fullyQualifiedRootPath))
            {
                return false;
            }
            else if (string.IsNullOrEmpty(myPath))
            {
                return false;
            }
            else
            {
                if (RequireFileName)
                {
                    if (string.IsNullOrEmpty(myFileName))
                    {
                        return false;
                    }
                    if (!(myFileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        private void Watch(string watch_folder)
        {
            FileSystemWatcher watcher = new FileSystemWatcher();

            // Only valid, existing folders are watched; a folder missing at this point gets no
            // watcher even if it is created later.
            if (IsValidFolder(watch_folder,true,false,false)  && Directory.Exists(watch_folder))
            {
                watcher.Path = watch_folder;
                watcher.NotifyFilter = NotifyFilters.FileName
                                     | NotifyFilters.DirectoryName
                                     | NotifyFilters.LastWrite
                                     | NotifyFilters.LastAccess;

                // Same *.pol pattern as the scan in GetPolicies.
                watcher.Filter = "*.pol";
                watcher.IncludeSubdirectories = false;

                // Add event handlers.
                watcher.Created += OnFileCreated;
                watcher.Deleted += OnFileDeleted;

                //NOTE: you will not get a rename event when "saving" over an existing file - instead you will the original file deleted
                watcher.Renamed += OnFileRenamed;

                // Begin watching.
                watcher.EnableRaisingEvents = true;

                // Kept in the list so SetWatch can reach it and it stays referenced.
                watchers.Add(watcher);
            }
        }
    }
}
