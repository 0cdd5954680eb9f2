using System;
using Elretra.Tools.Popups;

namespace PCmover.Infrastructure.Events
{
    /// <summary> The payload of <see cref="ShowOverlayPopup"/>; the tree reads none of its members. </summary>
    public class OverlayPopupArgs
    {
    }

    /// <summary> The payload of <see cref="ShowOverlayPopupResolve"/>: an overlay popup the host resolves and shows. </summary>
    public class OverlayPopupResolveArgs
    {
        /// <summary> What the host resolves: a popup of the given view type. </summary>
        public PopupEvents.ResolveInfo GetResolveInfo(Type viewType) => new PopupEvents.ResolveInfo(viewType);
    }
}
