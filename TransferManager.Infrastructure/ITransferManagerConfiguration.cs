using Elretra.Pcmover.Contracts;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// The transfer manager's start-up options.
    /// </summary>
    public interface ITransferManagerConfiguration
    {
        /// <summary> Simulated computers (the MockServices module) in place of the real services. </summary>
        bool UseMock { get; }

        bool UseTransferManager { get; }

        bool UsePolicyManager { get; }

        /// <summary> The folder of the logs, the transfer history and the transfers' work folders. </summary>
        string WorkFolder { get; }

        /// <summary> What the simulated activities' delays are divided by. </summary>
        int SimulatorSpeed { get; }

        PcmoverEdition PcmoverEngineEdition { get; }
    }
}
