using System;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// The kinds of items a fill task migrates, as combinable bits; None is 0. The engine's bits
    /// are not in this tree, so only None is named.
    /// </summary>
    [Flags]
    public enum MigrationItems
    {
        None = 0
    }
}
