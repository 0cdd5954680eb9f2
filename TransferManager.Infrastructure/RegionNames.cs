namespace TransferManager.Infrastructure
{
    /// <summary>
    /// The names of the regions the shell hosts and the modules fill.
    /// </summary>
    public static class RegionNames
    {
        /// <summary> The list of policy files (PolicyListModule). </summary>
        public const string PolicyListRegion = "PolicyListRegion";

        /// <summary> The editor of the open policy (PolicyEditorModule). </summary>
        public const string PolicyEditorRegion = "PolicyEditorRegion";

        /// <summary> The list of computers (Computers module). </summary>
        public const string ComputerListRegion = "ComputerListRegion";

        /// <summary> The list of transfers (Transfers module). </summary>
        public const string TransferListRegion = "TransferListRegion";

        /// <summary> The transfer history (Transfers module). </summary>
        public const string TransferHistoryListRegion = "TransferHistoryListRegion";

        /// <summary> The tabs of the driven transfers, one PCmover wizard each (ControlTransfer module). </summary>
        public const string PcmoverUiRegion = "PcmoverUiRegion";

        /// <summary> The pane that configures a transfer of the selected computers (ConfigureTransfer module). </summary>
        public const string ConfigureTransferRegion = "ConfigureTransferRegion";

        /// <summary> The pane that shows the selected computer's monitor (PcmDetail module). </summary>
        public const string PcmDetailRegion = "PcmDetailRegion";
    }
}
