namespace PCmover.Infrastructure
{
    /// <summary>
    /// A drive mapping as the editor lists it: the old drive's letter, the new drive, and whether it maps
    /// (false: the drive is excluded).
    /// </summary>
    public class UIDrivePair
    {
        public string OldDrive { get; set; }
        public string NewDrive { get; set; }
        public bool Selected { get; set; }
    }
}
