using System.Collections.ObjectModel;
using Unity;
using static PCmover.Infrastructure.DefaultPolicy;
using Prism.Commands;
using Prism.Events;
using PolicyEditorModule.Properties;

namespace PolicyEditorModule.ViewModels
{
    /// <summary>
    /// Editor tab for the folder and file redirections in sectionDocumentsPolicy. Folders and files
    /// each have an add, edit and remove flow through a popup. Cancel either drops a newly added
    /// entry or restores the saved copy.
    /// </summary>
    public class DocumentsPageTabViewModel : TabViewModelBase
    {
        #region Fields

        /// <summary>
        /// Null means the open folder popup is for a new entry, so Cancel removes it. Otherwise
        /// this holds the Path and Target to restore.
        /// </summary>
        private RedirectionData _OriginalFolderRedirection;

        private RedirectionData _OriginalFileRedirection;

        private ObservableCollection<RedirectionData> _Folders;

        private RedirectionData _SelectedFolderRedirection;

        private bool _IsFolderPopupOpen;

        /// <summary>
        /// Bound to the folder list's selected position. Cancel uses this index, not a search, to
        /// put the original back.
        /// </summary>
        private int _SelectedIndex;

        private ObservableCollection<RedirectionData> _Files;

        private RedirectionData _SelectedFileRedirection;

        private bool _IsFilePopupOpen;

        private int _SelectedFileIndex;

        #endregion

        /// <summary>Initializes a new instance of the <see cref="DocumentsPageTabViewModel" /> class.</summary>
        /// <param name="container">The container.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        public DocumentsPageTabViewModel(IUnityContainer container, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            Title      = Resources.DPTitle;
            HelpHtml = Resources.UiDPHelpTop;
            HelpURL = Resources.UiDPHelpURL;
            HelpBottom = Resources.UiDPHelpBottom;

            OnAddFolder = new DelegateCommand(OnAddFolderCommand, CanOnAddFolderCommand);
            OnEditFolder = new DelegateCommand(OnEditFolderCommand, CanOnEditFolderCommand);
            OnRemoveFolder = new DelegateCommand(OnRemoveFolderCommand, CanOnRemoveFolderCommand);
            OnFolderChanged = new DelegateCommand(OnFolderChangedCommand, CanOnFolderChangedCommand);
            OnFolderCanceled = new DelegateCommand(OnFolderCanceledCommand, CanOnFolderCanceledCommand);

            OnAddFile = new DelegateCommand(OnAddFileCommand, CanOnAddFileCommand);
            OnEditFile = new DelegateCommand(OnEditFileCommand, CanOnEditFileCommand);
            OnRemoveFile = new DelegateCommand(OnRemoveFileCommand, CanOnRemoveFileCommand);
            OnFileChanged = new DelegateCommand(OnFileChangedCommand, CanOnFileChangedCommand);
            OnFileCanceled = new DelegateCommand(OnFileCanceledCommand, CanOnFileCanceledCommand);
        }

        /// <summary>
        /// Gets or sets the folders.
        /// </summary>
        /// <value>The folders.</value>
        public ObservableCollection<RedirectionData> Folders
        {
            get => _Folders;

            set => SetPolicyProperty(nameof(Folders),
                policy.sectionDocumentsPolicy,
                ref _Folders,
                value);
        }

        /// <summary>
        /// Gets or sets the selected folder.
        /// </summary>
        /// <value>The selected folder.</value>
        public RedirectionData SelectedFolderRedirection
        {
            get => _SelectedFolderRedirection;

            set
            {
                SetProperty(ref _SelectedFolderRedirection, value);

                OnEditFolder.RaiseCanExecuteChanged();
                OnRemoveFolder.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is folder popup open.
        /// </summary>
        /// <value><c>true</c> if this instance is folder popup open; otherwise, <c>false</c>.</value>
        public bool IsFolderPopupOpen
        {
            get => _IsFolderPopupOpen;

            // Edit and Remove are disabled while a popup is open, so their enabled state is
            // re-queried when it opens or closes.
            set
            {
                SetProperty(ref _IsFolderPopupOpen, value);
                OnEditFolder.RaiseCanExecuteChanged();
                OnRemoveFolder.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets the index of the selected.
        /// </summary>
        /// <value>The index of the selected.</value>
        public int SelectedIndex
        {
            get => _SelectedIndex;

            set => SetProperty(ref _SelectedIndex, value);
        }

        /// <summary>
        /// Gets or sets the files.
        /// </summary>
        /// <value>The files.</value>
        public ObservableCollection<RedirectionData> Files
        {
            get => _Files;

            set => SetPolicyProperty(nameof(Files),
                policy.sectionDocumentsPolicy,
                ref _Files,
                value);
        }

        /// <summary>
        /// Gets or sets the selected file.
        /// </summary>
        /// <value>The selected file.</value>
        public RedirectionData SelectedFileRedirection
        {
            get => _SelectedFileRedirection;

            set
            {
                SetProperty(ref _SelectedFileRedirection, value);

                OnEditFile.RaiseCanExecuteChanged();
                OnRemoveFile.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is file popup open.
        /// </summary>
        /// <value><c>true</c> if this instance is file popup open; otherwise, <c>false</c>.</value>
        public bool IsFilePopupOpen
        {
            get => _IsFilePopupOpen;

            set
            {
                SetProperty(ref _IsFilePopupOpen, value);
                OnEditFile.RaiseCanExecuteChanged();
                OnRemoveFile.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets the index of the selected file.
        /// </summary>
        /// <value>The index of the selected file.</value>
        public int SelectedFileIndex
        {
            get => _SelectedFileIndex;

            set => SetProperty(ref _SelectedFileIndex, value);
        }

        /// <summary>
        /// Gets the on add folder.
        /// </summary>
        /// <value>The on add folder.</value>
        public DelegateCommand OnAddFolder { get; }

        /// <summary>
        /// Determines whether this instance [can on add folder command].
        /// </summary>
        /// <returns><c>true</c> if this instance [can on add folder command]; otherwise, <c>false</c>.</returns>
        private bool CanOnAddFolderCommand()
        {
            return !IsFolderPopupOpen;
        }

        /// <summary>
        /// Called when [on add folder command].
        /// </summary>
        private void OnAddFolderCommand()
        {
            _OriginalFolderRedirection = null;
            // The new entry is added to the list before the popup opens so that it can be edited
            // in place. Empty strings keep the EndsWith and IsNullOrEmpty checks away from null.
            SelectedFolderRedirection = new RedirectionData { Path = string.Empty, Target = string.Empty };
            Folders.Add(SelectedFolderRedirection);
            IsFolderPopupOpen = true;
        }

        /// <summary>
        /// Gets the on edit folder.
        /// </summary>
        /// <value>The on edit folder.</value>
        public DelegateCommand OnEditFolder { get; }

        /// <summary>
        /// Determines whether this instance [can on edit folder command].
        /// </summary>
        /// <returns><c>true</c> if this instance [can on edit folder command]; otherwise, <c>false</c>.</returns>
        private bool CanOnEditFolderCommand()
        {
            return SelectedFolderRedirection != null && !IsFolderPopupOpen;
        }

        /// <summary>
        /// Called when [on edit folder command].
        /// </summary>
        private void OnEditFolderCommand()
        {
            // Only Path and Target are saved. Transfer is recomputed from Target on refresh, so it
            // is not kept.
            _OriginalFolderRedirection = new RedirectionData
            {
                Path = SelectedFolderRedirection.Path,
                Target = SelectedFolderRedirection.Target
            };
            IsFolderPopupOpen = true;
        }

        /// <summary>
        /// Gets the on remove folder.
        /// </summary>
        /// <value>The on remove folder.</value>
        public DelegateCommand OnRemoveFolder { get; }

        /// <summary>
        /// Determines whether this instance [can on remove folder command].
        /// </summary>
        /// <returns><c>true</c> if this instance [can on remove folder command]; otherwise, <c>false</c>.</returns>
        private bool CanOnRemoveFolderCommand()
        {
            return SelectedFolderRedirection != null && !IsFolderPopupOpen;
        }

        /// <summary>
        /// Called when [on remove folder command].
        /// </summary>
        private void OnRemoveFolderCommand()
        {
            // Removes by reference from the displayed collection, which RefreshPage built as a
            // copy of the policy list.
            Folders.Remove(SelectedFolderRedirection);
            SetTabImage();
        }

        /// <summary>
        /// Gets the on folder changed.
        /// </summary>
        /// <value>The on folder changed.</value>
        public DelegateCommand OnFolderChanged { get; }

        /// <summary>
        /// Determines whether this instance [can on folder changed command].
        /// </summary>
        /// <returns><c>true</c> if this instance [can on folder changed command]; otherwise, <c>false</c>.</returns>
        private bool CanOnFolderChangedCommand()
        {
            return true;
        }

        /// <summary>
        /// Called when [on folder changed command].
        /// </summary>
        private void OnFolderChangedCommand()
        {

            // Strips every trailing backslash. For example, "C:\Data\\" becomes "C:\Data", and a
            // bare "\" becomes empty, which the check below then rejects.
            while (SelectedFolderRedirection.Path.EndsWith("\\"))
            {
                SelectedFolderRedirection.Path =
                    SelectedFolderRedirection.Path.Substring(0, SelectedFolderRedirection.Path.Length - 1);
            }

            while (SelectedFolderRedirection.Target.EndsWith("\\"))
            {
                SelectedFolderRedirection.Target =
                    SelectedFolderRedirection.Target.Substring(0, SelectedFolderRedirection.Target.Length - 1);
            }

            // An empty Path keeps the popup open with an error. The entry stays in the list until
            // it is fixed or cancelled. The dialog task is discarded, so the method returns
            // without waiting.
            if (string.IsNullOrEmpty(SelectedFolderRedirection.Path))
            {
                var _ = Elretra.Tools.Popups.WPFMessageBox.ShowDialogAsync(container, eventAggregator,
                    Resources.DPEnterFolderPath, Resources.ERROR);
                return;
            }

            IsFolderPopupOpen = false;
            SetTabImage();
            // Reassigning Folders through SetPolicyProperty is what writes the edited list into
            // the policy. It also recomputes Transfer from Target.
            RefreshPage(false);
            // Cleared last, so the refresh above still sees the edited entry and a later edit
            // needs a fresh selection.
            SelectedFolderRedirection = null;
        }

        /// <summary>
        /// Gets the on folder canceled.
        /// </summary>
        /// <value>The on folder canceled.</value>
        public DelegateCommand OnFolderCanceled { get; }

        /// <summary>
        /// Determines whether this instance [can on folder canceled command].
        /// </summary>
        /// <returns><c>true</c> if this instance [can on folder canceled command]; otherwise, <c>false</c>.</returns>
        private bool CanOnFolderCanceledCommand()
        {
            return true;
        }

        /// <summary>
        /// Called when [on folder canceled command].
        /// </summary>
        private void OnFolderCanceledCommand()
        {
            // A null original means the popup came from Add, so the unsaved new entry is dropped.
            if (_OriginalFolderRedirection == null)
            {
                Folders.Remove(SelectedFolderRedirection);
                SelectedFolderRedirection = null;
            }
            else
            {
                // A new object replaces the edited one at SelectedIndex, so
                // SelectedFolderRedirection is left pointing at an object no longer in the list.
                Folders[SelectedIndex] = new RedirectionData
                {
                    Path = _OriginalFolderRedirection.Path,
                    Target = _OriginalFolderRedirection.Target,
                    Transfer = !string.IsNullOrWhiteSpace(_OriginalFolderRedirection.Target)
                };
            }

            IsFolderPopupOpen = false;
        }

        /// <summary>
        /// Gets the on add file.
        /// </summary>
        /// <value>The on add file.</value>
        public DelegateCommand OnAddFile { get; }

        /// <summary>
        /// Determines whether this instance [can on add file command].
        /// </summary>
        /// <returns><c>true</c> if this instance [can on add file command]; otherwise, <c>false</c>.</returns>
        private bool CanOnAddFileCommand()
        {
            return !IsFilePopupOpen;
        }

        /// <summary>
        /// Called when [on add file command].
        /// </summary>
        private void OnAddFileCommand()
        {
            _OriginalFileRedirection = null;
            SelectedFileRedirection = new RedirectionData { Path = string.Empty, Target = string.Empty };
            Files.Add(SelectedFileRedirection);
            IsFilePopupOpen = true;
        }

        /// <summary>
        /// Gets the on edit file.
        /// </summary>
        /// <value>The on edit file.</value>
        public DelegateCommand OnEditFile { get; }

        /// <summary>
        /// Determines whether this instance [can on edit file command].
        /// </summary>
        /// <returns><c>true</c> if this instance [can on edit file command]; otherwise, <c>false</c>.</returns>
        private bool CanOnEditFileCommand()
        {
            return SelectedFileRedirection != null && !IsFilePopupOpen;
        }

        /// <summary>
        /// Called when [on edit file command].
        /// </summary>
        private void OnEditFileCommand()
        {
            _OriginalFileRedirection = new RedirectionData
            {
                Path = SelectedFileRedirection.Path,
                Target = SelectedFileRedirection.Target
            };
            IsFilePopupOpen = true;
        }

        /// <summary>
        /// Gets the on remove file.
        /// </summary>
        /// <value>The on remove file.</value>
        public DelegateCommand OnRemoveFile { get; }

        /// <summary>
        /// Determines whether this instance [can on remove file command].
        /// </summary>
        /// <returns><c>true</c> if this instance [can on remove file command]; otherwise, <c>false</c>.</returns>
        private bool CanOnRemoveFileCommand()
        {
            return SelectedFileRedirection != null && !IsFilePopupOpen;
        }

        /// <summary>
        /// Called when [on remove file command].
        /// </summary>
        private void OnRemoveFileCommand()
        {
            Files.Remove(SelectedFileRedirection);
            SetTabImage();
        }

        /// <summary>
        /// Gets the on file changed.
        /// </summary>
        /// <value>The on file changed.</value>
        public DelegateCommand OnFileChanged { get; }

        /// <summary>
        /// Determines whether this instance [can on file changed command].
        /// </summary>
        /// <returns><c>true</c> if this instance [can on file changed command]; otherwise, <c>false</c>.</returns>
        private bool CanOnFileChangedCommand()
        {
            return true;
        }

        /// <summary>
        /// Called when [on file changed command].
        /// </summary>
        private void OnFileChangedCommand()
        {
            // Unlike folders, file paths are not trimmed of trailing backslashes. OK here does not
            // refresh either, so Files is not reassigned through the policy setter.
            if (string.IsNullOrEmpty(SelectedFileRedirection.Path))
            {
                var _ = Elretra.Tools.Popups.WPFMessageBox.ShowDialogAsync(container, eventAggregator,
                    Resources.DPEnterFilePath, Resources.ERROR);
                return;
            }

            IsFilePopupOpen = false;
            SetTabImage();
        }

        /// <summary>
        /// Gets the on file canceled.
        /// </summary>
        /// <value>The on file canceled.</value>
        public DelegateCommand OnFileCanceled { get; }

        /// <summary>
        /// Determines whether this instance [can on file canceled command].
        /// </summary>
        /// <returns><c>true</c> if this instance [can on file canceled command]; otherwise, <c>false</c>.</returns>
        private bool CanOnFileCanceledCommand()
        {
            return true;
        }

        /// <summary>
        /// Called when [on file canceled command].
        /// </summary>
        private void OnFileCanceledCommand()
        {
            if (_OriginalFileRedirection == null)
            {
                Files.Remove(SelectedFileRedirection);
                SelectedFileRedirection = null;
            }
            else
            {
                // Restores the file through SelectedFileIndex, as the folder flow uses
                // SelectedIndex. The two indexes must track their own lists.
                Files[SelectedFileIndex] = new RedirectionData
                {
                    Path = _OriginalFileRedirection.Path,
                    Target = _OriginalFileRedirection.Target
                };
            }

            IsFilePopupOpen = false;
        }

        /// <summary>
        /// Refreshes the page.
        /// </summary>
        /// <param name="setDefault">if set to <c>true</c> [set default].</param>
        public override void RefreshPage(bool setDefault)
        {
            var pagePolicy = setDefault ? UnchangedPolicy.Clone() : policy;
            // Each list is copied into a new collection and assigned through the policy setter.
            // The policy then holds the new collection, and later edits go to it.
            Folders = new ObservableCollection<RedirectionData>(pagePolicy.sectionDocumentsPolicy.Folders);
            Files = new ObservableCollection<RedirectionData>(pagePolicy.sectionDocumentsPolicy.Files);

            foreach (var folder in Folders)
            {
                // Transfer is derived, never edited. It is true only when Target has
                // non-whitespace text. For example, Target "D:\Docs" gives true and "  " gives
                // false. Only folders get this, not files.
                folder.Transfer = !string.IsNullOrWhiteSpace(folder.Target);
            }
        }

        /// <summary>
        /// Sets the image of the tab to indicate if the data has been modified for this tab.
        /// </summary>
        protected override void SetTabImage()
        {
            IsModified = Changed(UnchangedPolicy?.sectionDocumentsPolicy, policy?.sectionDocumentsPolicy);
        }
    }
}
