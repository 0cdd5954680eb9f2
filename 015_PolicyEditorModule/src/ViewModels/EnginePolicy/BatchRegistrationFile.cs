using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static PCmover.Infrastructure.EnginePolicy;

namespace PolicyEditorModule.ViewModels.EnginePolicy
{
    /// <summary>
    /// The batch registration file of the registration tab: one source and destination machine a row,
    /// comma-separated.
    /// </summary>
    public static class BatchRegistrationFile
    {
        /// <summary>
        /// Adds a validation for each row of the file to <paramref name="validations"/>, skipping pairs it
        /// already holds. A row that cannot be read is handed to <paramref name="continueAfterBadRow"/>
        /// with its number; the reading stops unless it answers true.
        /// </summary>
        public static async Task Read(string path, bool isFirstRowHeader, ObservableCollection<ValidationCodePolicy> validations, Func<int, Task<bool>> continueAfterBadRow)
        {
            int colOld = -1;
            int colNew = -1;
            int currentLine = 0;

            foreach (string line in File.ReadAllLines(path))
            {
                // RemoveEmptyEntries drops empty fields, so a row with a blank cell shifts
                // later columns left; quoted values containing commas are also split.
                string[] data = line.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                if (colNew < 0) // if we don't know the columns yet
                {
                    if (isFirstRowHeader)
                    {
                        for (int i = 0; i < data.Length; i++)
                        {
                            // Only "old" and "new" are matched case-sensitively; "source"
                            // and "target" are matched case-insensitively. A later
                            // matching header overwrites an earlier one.
                            if (data[i].Contains("old") || data[i].ToLower().Contains("source"))
                                colOld = i;
                            else if (data[i].Contains("new") || data[i].ToLower().Contains("target"))
                                colNew = i;
                        }

                        // Didn't find the column headers. Assume colum 1 and 2.
                        if (colOld < 0 || colNew < 0)
                        {
                            colOld = 0;
                            colNew = 1;
                        }
                        continue;
                    }
                    else
                    {
                        colOld = 0;
                        colNew = 1;
                    }
                }

                currentLine++;
                try
                {
                    // Duplicate pairs inside the file are skipped, comparing names after
                    // stripping double quotes, so each source/destination pair is posted at
                    // most once.
                    // A row with fewer fields than the chosen column index throws here, which
                    // asks whether to keep importing; answering anything but yes stops at this
                    // row and keeps the rows already read.
                    if (!validations.Any(x => x.SrcNetworkName == data[colOld].Replace("\"", "") && x.DstNetworkName == data[colNew].Replace("\"", "")))
                        validations.Add(new ValidationCodePolicy { SrcNetworkName = data[colOld].Replace("\"", ""), DstNetworkName = data[colNew].Replace("\"", "") });
                }
                catch (Exception)
                {
                    // currentLine counts data rows only, so the header line is not
                    // included in the number shown.
                    if (!await continueAfterBadRow(currentLine))
                    {
                        break;
                    }
                }
            }
        }
    }
}
