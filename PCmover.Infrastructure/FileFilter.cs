namespace PCmover.Infrastructure
{
    /// <summary>
    /// A file filter of the advanced section: the files it matches, whether they transfer (null: the
    /// engine decides) and where they go.
    /// </summary>
    public class FileFilter
    {
        public FileFilter()
        {
        }

        public FileFilter(string filter, bool? transfer, string target)
        {
            this.filter = filter;
            this.transfer = transfer;
            this.target = target;
        }

        public string filter { get; set; }
        public bool? transfer { get; set; }
        public string target { get; set; }
    }
}
