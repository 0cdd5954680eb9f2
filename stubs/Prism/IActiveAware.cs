// Stand-in for Prism 6 (Prism.Core), which no registry serves: only the members the tree calls.
using System;

namespace Prism
{
    /// <summary> A view or view model told by its region whether it is the active one. </summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }

        event EventHandler IsActiveChanged;
    }
}
