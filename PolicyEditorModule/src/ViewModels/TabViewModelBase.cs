/*
 * Shared base for the policy editor tabs. Each tab mirrors one section of a live DefaultPolicy and
 * tracks whether that section differs from a defaults snapshot of the same policy type. When
 * PolicyUpdated arrives, the tab stores the live policy, rebuilds the static snapshot and calls
 * RefreshPage(false). A derived tab's property setters go through SetPolicyProperty, which writes
 * the value into the policy section by reflection and then calls SetTabImage. SetTabImage
 * overrides compare the snapshot and the live section with Changed and assign IsModified, whose
 * setter swaps the tab icon and font weight and publishes OnResetRaiseCanExecuteChanged for the
 * reset command.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

using Elretra.Tools.Popups;
using static Elretra.Tools.Popups.PopupEvents;

using Unity;

using PCmover.Infrastructure;
using static PCmover.Infrastructure.DefaultPolicy.SectionAdvancedPolicy;

using PolicyEditorModule.ViewModels;
using PolicyEditorModule.Views;

using Prism;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

using TransferManager.Infrastructure.UiEvents;

namespace PolicyEditorModule.ViewModels
{
    /// <summary>
    /// Derived tabs implement RefreshPage and usually override SetTabImage; container and
    /// eventAggregator are public so they can show dialogs and publish events.
    /// </summary>
    public abstract class TabViewModelBase : BindableBase, INavigationAware, IActiveAware
    {
        public readonly IUnityContainer container;
        public readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Live policy from the latest PolicyUpdated, and null until then. Derived setters
        /// dereference it, so they can only run after the first update.
        /// </summary>
        protected DefaultPolicy policy;

        private string _Title;
        private FontWeight _TitleFontWeight;
        private string _BoxUri;
        private bool _IsActive;
        private bool _IsModified;
        private string _HelpHtml;
        private string _HelpURL;
        private string _HelpBottom;

        /// <summary>
        /// With setDefault false the tab mirrors the live policy. With true it loads the defaults
        /// snapshot and, through its setters, writes those values into the live policy.
        /// </summary>
        public abstract void RefreshPage(bool setDefault);

        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }
        public FontWeight TitleFontWeight
        {
            get { return _TitleFontWeight; }
            set { SetProperty(ref _TitleFontWeight, value); }
        }
        public string BoxUri
        {
            get { return _BoxUri; }
            set { SetProperty(ref _BoxUri, value); }
        }
        /// <summary>
        /// Adding a handler throws NotSupportedException and removing one does nothing, so
        /// activation is reported only through IsActive's PropertyChanged.
        /// </summary>
        public event System.EventHandler IsActiveChanged
        {
            add { throw new NotSupportedException(); }
            remove { }
        }

        public bool IsActive
        {
            get { return _IsActive; }
            set { SetProperty(ref _IsActive, value); }
        }
        public bool IsModified
        {
            get { return _IsModified; }
            set
            {
                // The lines after SetProperty run on every assignment, even when the value is
                // unchanged, so each SetTabImage call republishes the reset event.
                SetProperty(ref _IsModified, value);

                BoxUri = _IsModified ? "/PolicyEditorModule;component/Assets/OKBoxLarge.png" : "/PolicyEditorModule;component/Assets/BoxLarge.png";
                TitleFontWeight = _IsModified ? FontWeights.Bold : FontWeights.Normal;
                eventAggregator.GetEvent<OnResetRaiseCanExecuteChanged>().Publish();
            }
        }
        public string HelpHtml
        {
            get { return _HelpHtml; }
            set { SetProperty(ref _HelpHtml, value); }
        }
        public string HelpURL
        {
            get { return _HelpURL; }
            set { SetProperty(ref _HelpURL, value); }
        }
        public string HelpBottom
        {
            get { return _HelpBottom; }
            set { SetProperty(ref _HelpBottom, value); }
        }

        /// <summary>
        /// Static, so one defaults snapshot is shared by every tab, and whichever handler replaces
        /// it last decides what all tabs compare against.
        /// </summary>
        protected static DefaultPolicy UnchangedPolicy { get; private set; }

        public TabViewModelBase(IUnityContainer container, IEventAggregator eventAggregator)
        {
            this.container = container;
            this.eventAggregator = eventAggregator;
            // eventAggregator must be assigned before this line because the IsModified setter
            // publishes through it. Each tab starts out marked modified until its SetTabImage
            // recomputes the flag.
            IsModified = true;

            eventAggregator.GetEvent<PolicyUpdated>().Subscribe(OnPolicyUpdated);
            eventAggregator.GetEvent<PolicyTypeChanged>().Subscribe(OnPolicyTypeChanged);
        }

        /// <summary>
        /// Takes a new defaults snapshot without touching the live policy, then recomputes only
        /// this tab's changed state. The General tab publishes this while the first PolicyUpdated is
        /// still going round, when the tabs after it have no policy yet: those get their state from
        /// their own refresh.
        /// </summary>
        void OnPolicyTypeChanged(DefaultPolicy unchangedPolicy)
        {
            UnchangedPolicy = unchangedPolicy;
            if (policy != null)
                SetTabImage();
        }

        /// <summary>
        /// Every tab instance subscribes, so each PolicyUpdated rebuilds the shared snapshot once
        /// per tab. The snapshot is a new DefaultPolicy of the same type whose advanced
        /// MigModSettings come from GetDefaultMigmodSettings; RefreshPage(false) then loads the
        /// live values.
        /// </summary>
        private void OnPolicyUpdated(DefaultPolicy policy)
        {
            this.policy = policy;
            UnchangedPolicy = new DefaultPolicy(policy.PolicyType);
            UnchangedPolicy.sectionAdvancedPolicy.MigModSettings = GetDefaultMigmodSettings();
            RefreshPage(false);
        }

        /// <summary>
        /// Returning true lets Prism reuse this tab instance for later navigation requests to its
        /// view instead of creating another.
        /// </summary>
        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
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
        /// The base tab has no changed state to show; overrides assign IsModified.
        /// </summary>
        protected virtual void SetTabImage()
        {
        }

        /// <summary>
        /// policyStorage names a public property on the section object passed in, and an empty name
        /// or a missing property skips the write. The view-model field is then updated and
        /// SetTabImage runs whether or not the value changed; the result is SetProperty's, which is
        /// true only on a change.
        /// </summary>
        protected virtual bool SetPolicyProperty<T>(string policyStorage, object policy, ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (!string.IsNullOrEmpty(policyStorage))
            {
                var property = policy.GetType().GetProperty(policyStorage);
                property?.SetValue(policy, value);
            }

            bool result = SetProperty(ref storage, value, propertyName);
            SetTabImage();
            return result;
        }

        /// <summary>
        /// NOTE: all Enum needs to be from PCmover.Infrastructure only due to how lame the Nullable Enum are.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected static bool? ConvertTristateToThreeState(DefaultPolicy.Tristate value)
        {
            // None maps to null and True to true; every other value maps to false.
            return value == DefaultPolicy.Tristate.None
                ? (bool?)null
                : value == DefaultPolicy.Tristate.True
                ? true
                : false;
        }

        /// <summary>
        /// NOTE: all Enum needs to be from PCmover.Infrastructure only due to how lame the Nullable Enum are.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected static DefaultPolicy.Tristate ConvertThreeStateToTristate(bool? value)
        {
            // Reverse mapping: null to None, true to True, false to False.
            return value == null
                ? DefaultPolicy.Tristate.None
                : (bool)value
                ? DefaultPolicy.Tristate.True
                : DefaultPolicy.Tristate.False;
        }

        /// <summary>
        /// Checks to see if the Policy Page has the same number of properties as the ViewModel, less fudge.
        /// Properties of type XmlComment and properties declared in TabViewModelBase are not counted.
        /// </summary>
        /// <param name="policyPageType"></param>
        /// <param name="viewModelPageType"></param>
        /// <param name="fudge"></param>
        public static bool CheckProperties(Type policyPageType, Type viewModelPageType, int fudge)
        {
            int policyPagePropertiesCount = 0;
            foreach (PropertyInfo item in policyPageType.GetProperties())
            {
                if (item.PropertyType.Name != "XmlComment")
                    policyPagePropertiesCount++;
            }

            int viewModelPagePropertiesCount = 0;
            foreach (PropertyInfo item in viewModelPageType.GetProperties())
            {
                // GetProperties() returns public properties only, so protected members such as
                // UnchangedPolicy are never counted here.
                if (item.DeclaringType.Name != "TabViewModelBase")
                {
                    viewModelPagePropertiesCount++;
                }
            }

            // Example with fudge 1: a section with 3 counted properties passes only if the view
            // model adds 4 public properties of its own. A mismatch shows a blocking message box
            // and returns false.
            if (policyPagePropertiesCount != viewModelPagePropertiesCount - fudge)
            {
                MessageBox.Show("You are missing a property in " + viewModelPageType.FullName);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Thin wrapper over XmlCompare.Changed. The SetTabImage overrides pass sections through
        /// ?., so either argument may be null.
        /// </summary>
        public static bool Changed<T>(T a, T b)
        {
            return XmlCompare.Changed(a, b);
        }
    }
}
