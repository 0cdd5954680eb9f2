/*
 * Exposes the advanced options page section of the policy as bindable properties for its editor
 * tab. RefreshPage copies values from either the current or the unchanged policy into these
 * properties. Each setter passes its new value to SetPolicyProperty with the
 * advancedOptionsPagePolicy section. _RefreshComplete holds back the auto-navigation rule until
 * the first refresh ends; after that, a selection of None forces the page to be shown. SetTabImage
 * flags the tab as modified by comparing the two policies' sections.
 */
using Elretra.Tools.Popups;
using Unity;
using PCmover.Infrastructure;
using static PCmover.Infrastructure.DefaultPolicy;

using Prism.Events;

using System.Collections.Generic;


namespace PolicyEditorModule.ViewModels
{
	/// <summary>
	/// View Model for Advanced Options tab in the Policy Editor
	/// </summary>
	internal class AdvancedOptionsPageTabViewModel : TabViewModelBase
	{
		/// <summary>
		/// Stays false until RefreshPage finishes once, so CheckAutoNavigation does nothing while
		/// the first load is still assigning properties one by one.
		/// </summary>
		private bool _RefreshComplete;

		#region Private fields for Public Properties
		private bool _IsPageDisplayed;
		private bool _HideTransferButton;
		private bool _HideFilesBasedButton;
		private bool _HideImageButton;
		private bool _HideProfileButton;
		private OptionSelections _AoOptionSelection;
		#endregion

		#region Public Properties
		public bool IsPageDisplayed
		{
			get { return _IsPageDisplayed; }
			set => SetPolicyProperty(nameof(IsPageDisplayed), policy.advancedOptionsPagePolicy, ref _IsPageDisplayed, value);
		}

		/// <summary>
		/// True for any selection except None; its change is raised only through
		/// CheckAutoNavigation, since it has no setter of its own.
		/// </summary>
		public bool CanAutoNavigate
		{
			get
			{
				return (AoOptionSelection != OptionSelections.None);
			}
		}

		public bool HideTransferButton
		{
			get { return _HideTransferButton; }
			set => SetPolicyProperty(nameof(HideTransferButton), policy.advancedOptionsPagePolicy, ref _HideTransferButton, value);
		}

		public bool HideFilesBasedButton
		{
			get { return _HideFilesBasedButton; }
			set => SetPolicyProperty(nameof(HideFilesBasedButton), policy.advancedOptionsPagePolicy, ref _HideFilesBasedButton, value);
		}

		public bool HideImageButton
		{
			get { return _HideImageButton; }
			set => SetPolicyProperty(nameof(HideImageButton), policy.advancedOptionsPagePolicy, ref _HideImageButton, value);
		}

		public bool HideProfileButton
		{
			get { return _HideProfileButton; }
			set => SetPolicyProperty(nameof(HideProfileButton), policy.advancedOptionsPagePolicy, ref _HideProfileButton, value);
		}

		/// <summary>
		/// Built anew on each read, pairing each of the five selections with its localized caption.
		/// </summary>
		public Dictionary<OptionSelections, string> OptionSelectionsEnumsWithCaptions =>
			new Dictionary<OptionSelections, string>()
			{
				{OptionSelections.None, Properties.Resources.None },
				{OptionSelections.FileBased, Properties.Resources.FileBased},
				{OptionSelections.ImageCreation, Properties.Resources.ImageAndDriveAssistant},
				{OptionSelections.ProfileMigrator, Properties.Resources.ProfileMigrator},
				{OptionSelections.DirectTransfer,Properties.Resources.TransferBetweenPCs},
			};

		public OptionSelections AoOptionSelection
		{
			get { return _AoOptionSelection; }
			set
			{
				// The rule is checked after the value is stored, so CanAutoNavigate already reads
				// the new selection.
				SetPolicyProperty(nameof(AoOptionSelection), policy.advancedOptionsPagePolicy, ref _AoOptionSelection, value);
				CheckAutoNavigation();
			}
		}
		#endregion

		public AdvancedOptionsPageTabViewModel(IUnityContainer container, IEventAggregator eventAggregator)
			: base(container, eventAggregator)
		{
			Title = Properties.Resources.AoTitle;
			HelpHtml = Properties.Resources.UiAoHelpTop;
			HelpURL = Properties.Resources.UiAoHelpURL;
			HelpBottom = Properties.Resources.UiAoHelpBottom;
		}

		public override void RefreshPage(bool setDefault)
		{
			CheckProperties(typeof(AdvancedOptionsPagePolicy), typeof(AdvancedOptionsPageTabViewModel), 2);

			// With setDefault the values come from UnchangedPolicy instead of the current policy.
			var policyToUse = setDefault ? UnchangedPolicy : policy;


			IsPageDisplayed = policyToUse.advancedOptionsPagePolicy.IsPageDisplayed;
			// On the first refresh this setter's check returns early; on later ones it runs at
			// once, so a stored None overrides the IsPageDisplayed value assigned just above.
			AoOptionSelection = policyToUse.advancedOptionsPagePolicy.AoOptionSelection;

			HideFilesBasedButton = policyToUse.advancedOptionsPagePolicy.HideFilesBasedButton;
			HideImageButton = policyToUse.advancedOptionsPagePolicy.HideImageButton;
			HideProfileButton = policyToUse.advancedOptionsPagePolicy.HideProfileButton;
			HideTransferButton = policyToUse.advancedOptionsPagePolicy.HideTransferButton;

			// The check runs once with all values loaded. Example: IsPageDisplayed false with
			// selection None ends with IsPageDisplayed true.
			_RefreshComplete = true;
			CheckAutoNavigation();
		}

		protected override void SetTabImage()
		{
			IsModified = Changed(UnchangedPolicy?.advancedOptionsPagePolicy, policy?.advancedOptionsPagePolicy);
		}

		private void CheckAutoNavigation()
		{
			if (!_RefreshComplete) return;
			RaisePropertyChanged(nameof(CanAutoNavigate));

			//if CanAutoNavigate is false then always show the page
			if (!CanAutoNavigate) IsPageDisplayed = true;
		}

	}
}
