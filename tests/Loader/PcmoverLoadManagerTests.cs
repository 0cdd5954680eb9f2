/*
 * Starts the loader service host in process and queries it over net.tcp, then checks by reflection
 * how the private ParseCommandLine splits an uninstall command line into program and arguments.
 */
using System.Diagnostics;
using System.Reflection;
using System.ServiceModel;
using Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverLoad.Proxies;
using Elretra.PcmoverLoader.Infrastructure;
using Xunit;

namespace Elretra.Tests.Loader
{
    public class PcmoverLoadManagerTests
    {
        [Fact]
        public void LoaderServiceAnswersOnItsTcpPortAndUnloadsNothingWhenNothingIsLoaded()
        {
            // As the loader service program creates it; the host opens net.tcp 29724.
            var host = new PcmoverLoadManager(null).CreateServiceHost();
            try
            {
                Assert.NotNull(host);
                var endpoint = new PcmoverLoaderServiceEndpoint { Host = "127.0.0.1" };
                endpoint.Binding = endpoint.CreateBindingFromType(typeof(NetTcpBinding));
                var client = new PcmoverLoaderClient<IPcmoverLoaderService>(endpoint.Binding, endpoint.EndpointAddress);
                try
                {
                    var flags = LoaderInfoFlags.PcmoverPath | LoaderInfoFlags.EnvironmentVariables;
                    var info = client.GetLoaderInfo(flags);
                    // ValidProperties echoes the requested flags; with nothing loaded the state is
                    // NotLoaded and the path reads as ".".
                    Assert.Equal((flags, LoadState.NotLoaded, true, ".", true), (info.ValidProperties, info.State, info.IsService, info.PcmoverPath, info.IsPcmoverAccessible));
                    Assert.NotEmpty(info.EnvironmentVariables);

                    // Unloading with nothing loaded returns NotLoaded instead of failing.
                    Assert.Equal(LoadResult.NotLoaded, client.Unload());
                }
                finally
                {
                    client.Abort();
                }
            }
            finally
            {
                // The conditional call skips Abort when CreateServiceHost returned null.
                host?.Abort();
            }
        }

        [Theory]
        [InlineData("MsiExec.exe /X{6F3C2A1B-0000-4000-8000-000000000001} /qn", "MsiExec.exe", "/X{6F3C2A1B-0000-4000-8000-000000000001} /qn")]
        [InlineData("\"C:\\Program Files\\PCmover Loader\\uninstall.exe\" /S", "C:\\Program Files\\PCmover Loader\\uninstall.exe", "/S")]
        [InlineData("  C:\\uninstall.exe ", "C:\\uninstall.exe", "")]
        public void ParseCommandLineSplitsAnUninstallStringIntoProgramAndArguments(string commandLine, string fileName, string arguments)
        {
            // ParseCommandLine is a private instance method, so it is found and invoked by
            // reflection on a manager built with null.
            var parse = typeof(PcmoverLoadManager).GetMethod("ParseCommandLine", BindingFlags.Instance | BindingFlags.NonPublic);
            var startInfo = (ProcessStartInfo)parse.Invoke(new PcmoverLoadManager(null), new object[] { commandLine });
            // Quotes around a program path are dropped, surrounding spaces are trimmed leaving
            // empty arguments, and the process is never started through the shell.
            Assert.Equal((fileName, arguments, false), (startInfo.FileName, startInfo.Arguments, startInfo.UseShellExecute));
        }
    }
}
