namespace PCmover.Infrastructure
{
    /// <summary>
    /// The payload of <see cref="Events.IsLatestVersionEvent"/>: the program's version against the
    /// latest; the tree reads none of its members.
    /// </summary>
    public class VersionInfo
    {
    }
}
