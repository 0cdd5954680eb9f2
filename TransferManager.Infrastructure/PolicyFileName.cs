using System.IO;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// A policy file as the lists show it: its full path and its name.
    /// </summary>
    public class PolicyFileName
    {
        public PolicyFileName(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary> The full path of the file. </summary>
        public string FilePath { get; }

        /// <summary> The file name alone, for example "policy.pol". </summary>
        public string FileName => Path.GetFileName(FilePath);
    }
}
