/*
 * Starts PcmoverEngine.exe as a separate process and checks over net.tcp that it hosts both
 * plug-ins, then starts it on an empty folder and checks that it exits with ServiceFileMissing.
 * StartEngine launches the process directly or through mono, Ask retries a call until the endpoint
 * answers, and VersionOf reads the expected versions from the plug-in assemblies beside the tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers.Wcf;
using Xunit;

namespace Elretra.Tests.Loader
{
    public class PcmoverEngineTests
    {
        /// <summary> The tests' folder holds PcmoverEngine.exe, its .config and both plug-ins. </summary>
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary> PcmoverEngine.exe on <paramref name="pcmoverFolder"/>, with no event names and pid and token 0. </summary>
        private static Process StartEngine(string pcmoverFolder)
        {
            var exe = Path.Combine(Folder, "PcmoverEngine.exe");
            // Arguments in order: the quoted folder, two empty quoted event names, then pid and
            // token.
            var args = $"\"{pcmoverFolder}\" \"\" \"\" 0 0";
            // Under Mono the exe is run by the mono command, its quoted path placed ahead of the
            // same arguments.
            var mono = Type.GetType("Mono.Runtime") != null;
            return Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? $"\"{exe}\" {args}" : args) { UseShellExecute = false });
        }

        /// <summary> Calls the endpoint on 127.0.0.1 over net.tcp, again until its host is open (30 s at most). </summary>
        private static TResult Ask<TChannel, TResult>(LlEndpoint endpoint, Func<TChannel, TResult> call)
        {
            endpoint.Host = "127.0.0.1";
            endpoint.Binding = endpoint.CreateBindingFromType(typeof(NetTcpBinding));
            // Retries every 200 ms; the catch condition lets the exception through once the
            // deadline has passed, and any other exception type at once.
            for (var deadline = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(200))
            {
                var factory = new ChannelFactory<TChannel>(endpoint.Binding, endpoint.EndpointAddress);
                try
                {
                    return call(factory.CreateChannel());
                }
                catch (Exception e) when ((e is EndpointNotFoundException || e is SocketException) && DateTime.UtcNow < deadline)
                {
                }
                finally
                {
                    // Each attempt's factory is aborted, whether the call returned, failed or is
                    // retried.
                    factory.Abort();
                }
            }
        }

        /// <summary>
        /// GetAssemblyName reads the version from the file without loading the assembly.
        /// </summary>
        private static Version VersionOf(string assembly) => AssemblyName.GetAssemblyName(Path.Combine(Folder, assembly + ".dll")).Version;

        [Fact]
        public void EngineHostsBothPluginsOverTcpAndExitsWhenAPluginIsMissing()
        {
            var engine = StartEngine(Folder);
            try
            {
                Assert.Equal(VersionOf("PcmoverService"), Ask(new PcmoverQueryEndpoint(), (IPcmoverQuery c) => c.GetPcmoverVersion()));
                Assert.Equal(VersionOf("Elretra.Download.Manager"), Ask(new DownloadQueryEndpoint(), (IDownloadQuery c) => c.GetDownloadVersion()));
                Assert.False(engine.HasExited);
            }
            finally
            {
                // Kill only if the engine is still running; WaitForExit then makes sure the
                // process is gone before the next start.
                if (!engine.HasExited)
                {
                    engine.Kill();
                }

                engine.WaitForExit();
            }

            var empty = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                engine = StartEngine(empty);
                // An engine missing a plug-in must exit by itself within 30 s; its exit code is
                // read as a LoadResult value.
                Assert.True(engine.WaitForExit(30000));
                Assert.Equal(LoadResult.ServiceFileMissing, (LoadResult)engine.ExitCode);
            }
            finally
            {
                // Delete without recursion succeeds only while the folder is still empty.
                Directory.Delete(empty);
            }
        }
    }
}
