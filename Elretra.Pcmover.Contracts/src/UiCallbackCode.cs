namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Codes of the engine's compiled UICC messages. A client looks up a resource named
    /// code.ToString() and shows the engine's own text when there is none. The engine's codes are
    /// not in this tree, so only None (0) is named.
    /// </summary>
    public enum UiCallbackCode
    {
        None
    }
}
