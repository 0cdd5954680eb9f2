namespace PCmover.Tools
{
    /// <summary>
    /// The kind of a licence as the licence server gives it, by number (the Type of its serial number
    /// query). The tree names no kind, so a kind shows as its number.
    /// </summary>
    public enum ValidateType : short
    {
    }
}
