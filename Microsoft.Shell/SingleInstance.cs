// Stand-in for the source-only "single instance" sample (namespace Microsoft.Shell) that the WPF
// programs PolicyManager and RemotePcmoverLoader copied: written from their callers, a named mutex
// marks the first instance and a named pipe hands a later launch's command line to it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// The application class of a program that runs once per session.
    /// </summary>
    public interface ISingleInstanceApp
    {
        /// <summary>
        /// Receives the command line of a later launch, the executable path first; runs on the
        /// application's dispatcher.
        /// </summary>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    /// <summary>
    /// Lets one instance of <typeparamref name="TApplication"/> run per session: the first launch
    /// takes the mutex and listens; a later one sends its arguments to the first and ends.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex _mutex;
        private static CancellationTokenSource _listening;

        /// <summary>
        /// True for the first instance, which then listens for later launches until
        /// <see cref="Cleanup"/>; false for a later one, after its arguments went to the first.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            // A mutex name without prefix is local to the session; pipe names are machine-wide,
            // so the pipe's name carries the session.
            var pipeName = uniqueName + "." + Process.GetCurrentProcess().SessionId;
            _mutex = new Mutex(true, uniqueName, out var firstInstance);
            if (firstInstance)
            {
                _listening = new CancellationTokenSource();
                Task.Run(() => ListenAsync(pipeName, _listening.Token));
            }
            else
            {
                SendArgs(pipeName, Environment.GetCommandLineArgs());
                _mutex.Dispose();
                _mutex = null;
            }

            return firstInstance;
        }

        /// <summary> Stops listening and releases the mutex; called on the thread that took it. </summary>
        public static void Cleanup()
        {
            _listening?.Cancel();
            _listening = null;
            if (_mutex != null)
            {
                _mutex.ReleaseMutex();
                _mutex.Dispose();
                _mutex = null;
            }
        }

        private static async Task ListenAsync(string pipeName, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        await pipe.WaitForConnectionAsync(token).ConfigureAwait(false);
                        var reader = new BinaryReader(pipe);
                        var args = new List<string>();
                        for (var count = reader.ReadInt32(); count > 0; count--)
                        {
                            args.Add(reader.ReadString());
                        }

                        Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                            (Application.Current as TApplication)?.SignalExternalCommandLineArgs(args)));
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (IOException)
                {
                    // A launch that broke off its message is dropped; the next one is awaited.
                }
            }
        }

        private static void SendArgs(string pipeName, string[] args)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    // The first instance may still be starting its listener.
                    pipe.Connect(5000);
                    var writer = new BinaryWriter(pipe);
                    writer.Write(args.Length);
                    foreach (var arg in args)
                    {
                        writer.Write(arg);
                    }

                    writer.Flush();
                }
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is UnauthorizedAccessException)
            {
                // The first instance is not listening (it is ending): the arguments are lost.
            }
        }
    }
}
