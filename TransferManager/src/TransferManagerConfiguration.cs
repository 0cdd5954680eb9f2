/*
 * Turns the startup command-line arguments into read-only flags and values, which the Bootstrapper
 * and types resolved from the container read.
 */
using Elretra.Pcmover.Contracts;
using TransferManager.Infrastructure;
using System.Windows;

namespace TransferManager
{
    public class TransferManagerConfiguration : ITransferManagerConfiguration
    {
        public bool UseMock { get; }
        public bool UseTransferManager { get; }
        public bool UsePolicyManager { get; }
        public string WorkFolder { get; }
        public int SimulatorSpeed { get; } = 1;
        public PcmoverEdition PcmoverEngineEdition { get; } = PcmoverEdition.Enterprise;

        public TransferManagerConfiguration(StartupEventArgs e, string workFolder)
        {
            WorkFolder = workFolder;
            UseTransferManager = true;
            UsePolicyManager = false;

            // Arguments match only as exact, case-sensitive strings; unknown ones are ignored and
            // repeats have no further effect. For example "/mock /fast" sets UseMock and raises
            // SimulatorSpeed from 1 to 10.
            foreach (var a in e.Args)
            {
                switch (a)
                {
                    case "/mock":
                        UseMock = true;
                        break;

                    case "/fast":
                        SimulatorSpeed = 10;
                        break;

                    case "/tm":
                        UseTransferManager = true;
                        break;

                    case "/nopol":
                        UsePolicyManager = false;
                        break;
                }
            }
        }
    }
}
