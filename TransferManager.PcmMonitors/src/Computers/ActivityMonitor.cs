namespace TransferManager.PcmMonitors.Computers
{
}
