/*
 * Wraps a report file path and opens the file by passing that path to Process.Start; any exception
 * from starting it, such as for a missing file, is caught and ignored.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace TransferManager
{
    public class Reports
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }

        public Reports(string path)
        {
            this.FilePath = path;
            this.FileName = Path.GetFileName(path);
        }

        public void Open()
        {
            try
            {
                Process.Start(new ProcessStartInfo(this.FilePath));
            }
            catch (Exception)
            {
            }
        }
    }
}
