namespace TransferManager.PcmMonitors.Computers
{
    public class ComputerNames : IComputerNames
    {
        #region IComputerNames interface members

        public string HostName { get; set; }
        public string MachineName { get; set; }
        /// <summary>
        /// Computed on every read, so changes to HostName or MachineName show up immediately.
        /// </summary>
        public string DisplayName { get { return GetDisplayName(HostName, MachineName); } }

        #endregion

        #region API

        /// <summary>
        /// This method gets the text displayed in computer view box based on whether the information is
        /// from the PCmover service on the local computer or a remote computer.
        /// </summary>
        /// <param name="hostName">Host computer name</param>
        /// <param name="machineName">PCmover service machine name</param>
        /// <returns>String to display in the computer view box</returns>
        public static string GetDisplayName(string hostName, string machineName)
        {
            // If this facade is for the PCmover service on the local computer (the loopback host)...
            if (0 == string.Compare(machineName, hostName, true))
            {
                // ...then display only the host name
                return hostName;
            }

            // ...otherwise display the service machine name with the host name in parenthesis
            return string.Format("{0} ({1})", machineName, hostName);
        }

        #endregion

        #region Constructors

        public ComputerNames()
        {
        }

        public ComputerNames(IComputerNames other)
        {
            SetNames(other);
        }

        /// <summary>
        /// A null argument clears both names.
        /// </summary>
        public void SetNames(IComputerNames other)
        {
            HostName = other?.HostName;
            MachineName = other?.MachineName;
        }

        #endregion
    }
}
