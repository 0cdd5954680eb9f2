using System;
using Prism.Events;
using Unity.Resolution;

namespace Elretra.Tools.Popups
{
    /// <summary>
    /// The popup event and its types, declared in a class so that one <c>using static</c> brings them in.
    /// </summary>
    public class PopupEvents
    {
        /// <summary> The buttons of a message box. </summary>
        public enum MBType
        {
            /// <summary> An OK button. </summary>
            OK,
            Ok = OK,
            ok = OK,
            YesNo,
            YesNoCancel,
            /// <summary> A plain message with an OK button. </summary>
            Normal
        }

        /// <summary>
        /// Asks the window's popup host (a <see cref="PopupContainerViewModelBase"/> on the same aggregator) to
        /// resolve the view from its container and show it.
        /// </summary>
        public class ShowPopup : PubSubEvent<ResolveInfo>
        {
        }

        /// <summary> Which popup view to resolve, and values its constructor gets instead of resolving them. </summary>
        public class ResolveInfo
        {
            public ResolveInfo(Type viewType, params ResolverOverride[] overrides)
            {
                ViewType = viewType;
                Overrides = overrides;
            }

            /// <summary> A view type that implements <see cref="IHasPopupData"/>. </summary>
            public Type ViewType { get; }

            public ResolverOverride[] Overrides { get; }
        }
    }
}
