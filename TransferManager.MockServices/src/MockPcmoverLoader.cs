/*
 * Simulates the PCmover loader for one mock computer. It reports loader state and loads or unloads
 * a mock PCmover service by delegating to the MockComputer passed to the constructor. Whether
 * PCmover counts as loaded is read fresh on each call from whether that computer's PcmoverService
 * is null, so GetLoaderInfo, Load and Unload agree without keeping state of their own. The UI
 * endpoint is created and configured by the computer in the constructor, before
 * LoaderEndpointAddress can be read.
 */
using System;
using System.Collections;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverLoader.Infrastructure;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;

namespace TransferManager.MockServices
{
    /// <summary>
    /// A class providing a mock Pcmover installation unit.
    /// </summary>
    public class MockPcmoverLoader : IPcmoverLoaderBase
    {
        private MockComputer _computer;
        /// <summary>
        /// Captured once when the instance is created, so every GetLoaderInfo call reports the same
        /// StartTime.
        /// </summary>
        private DateTime _startTime = DateTime.UtcNow;

        // This is the mock PC, so return it
        public MachineData ThisMachine { get; }

        /// <summary>
        /// Relies on the constructor having assigned LoaderEndpoint; it is never reassigned
        /// afterwards.
        /// </summary>
        public System.ServiceModel.EndpointAddress LoaderEndpointAddress => LoaderEndpoint.EndpointAddress;

        public PcmoverLoaderUiEndpoint LoaderEndpoint { get; private set; }

        // Create the instance for the current computer
        public MockPcmoverLoader(MockComputer computer)
        {
            _computer = computer;
            ThisMachine = _computer.ThisMachine;          // This code is running on this computer.

            // configure loader endpoints
            LoaderEndpoint = new PcmoverLoaderUiEndpoint();
            computer.ConfigureEndpoint(LoaderEndpoint);
        }

        public LoaderInfo GetLoaderInfo(LoaderInfoFlags flags)
        {
            // ValidProperties echoes the requested flags, and only the optional properties whose
            // flag is set are filled in below. For example, passing only CreationTime leaves
            // PcmoverPath, RebootPending and EnvironmentVariables unset.
            LoaderInfo senderInfo = new LoaderInfo
            {
                ValidProperties = flags,

                IsService = false,

                StartTime = _startTime,

                State = _computer.PcmoverService == null ? LoadState.NotLoaded : LoadState.Loaded,

                WindowsVersion = ThisMachine.WindowsVersion.Version,
            };

            if (flags.HasFlag(LoaderInfoFlags.PcmoverPath))
            {
                // The simulated PCmover is always present in the loader's folder and reachable.
                senderInfo.PcmoverPath = ".";
                senderInfo.IsPcmoverAccessible = true;
            }

            if (flags.HasFlag(LoaderInfoFlags.CreationTime))
            {
                // The creation time is taken from the mock machine's Age.
                senderInfo.CreationTime = ThisMachine.Age;
            }

            if (flags.HasFlag(LoaderInfoFlags.RebootPending))
            {
                senderInfo.RebootPending = RebootPendingReasons.None;
            }

            if (flags.HasFlag(LoaderInfoFlags.EnvironmentVariables))
            {
                // These are the environment variables of the process running the mock, not
                // simulated values.
                senderInfo.EnvironmentVariables = Environment.GetEnvironmentVariables();
            }

            return senderInfo;
        }

        public LoadResult Load(IDictionary environment)
        {
            // The environment argument is ignored. A second Load returns AlreadyLoaded and does
            // not create another service.
            if (_computer.PcmoverService != null)
            {
                return LoadResult.AlreadyLoaded;
            }

            _computer.CreateMockPcmoverService();

            return LoadResult.Success;
        }

        public LoadResult Unload()
        {
            // Mirrors Load: unloading when nothing is loaded reports NotLoaded and leaves the
            // computer unchanged.
            if (_computer.PcmoverService == null)
            {
                return LoadResult.NotLoaded;
            }

            _computer.RemoveMockPcmoverService();

            return LoadResult.Success;
        }

        public bool UninstallLoader()
        {
            // Not supported by the mock
            throw new NotSupportedException();
        }
    }
}
