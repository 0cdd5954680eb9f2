using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace Elretra.Tools.Helpers
{
    /// <summary>
    /// A trace source that writes to one log file, switched on or off by the application setting
    /// named by <see cref="EnabledSettingName"/>.
    /// </summary>
    public class LlTraceSource : TraceSource
    {
        /// <summary>
        /// How much of an exception <see cref="TraceException(Exception, ExceptionDetails, string)"/> writes.
        /// </summary>
        public enum ExceptionDetails
        {
            /// <summary> The exception's type and message. </summary>
            Message,

            /// <summary> The whole exception, with its stack trace and inner exceptions. </summary>
            Full
        }

        /// <summary>
        /// Creates a source that traces every level; nothing reaches a file before InitLogging.
        /// </summary>
        public LlTraceSource(string name) : base(name, SourceLevels.All)
        {
        }

        /// <summary>
        /// The appSettings key that turns file logging on ("true") or off ("false"); logging is on
        /// when the key is missing.
        /// </summary>
        public string EnabledSettingName { get; set; } = "LoggingEnabled";

        /// <summary>
        /// Logs to a file at <paramref name="relativePath"/> under the machine-wide application
        /// data folder; its parts may be separated by backslashes on any system.
        /// </summary>
        public void InitLoggingFromAppData(string relativePath)
        {
            InitLogging(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                relativePath.Replace('\\', Path.DirectorySeparatorChar)));
        }

        /// <summary>
        /// Sends this source's traces to the file at <paramref name="path"/>, appending, when the
        /// enabled setting is on; when it is off the source writes nowhere. The setting read is
        /// <paramref name="enabledSettingName"/>, or <see cref="EnabledSettingName"/> when null.
        /// </summary>
        public void InitLogging(string path, string enabledSettingName = null)
        {
            Listeners.Clear();
            if (!ConfigHelper.GetBoolSetting(enabledSettingName ?? EnabledSettingName, true))
            {
                return;
            }

            var folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            Listeners.Add(new TextWriterTraceListener(path) { TraceOutputOptions = TraceOptions.DateTime | TraceOptions.ThreadId });
            Trace.AutoFlush = true;
        }

        /// <summary> True when an event of this type would be written. </summary>
        public bool ShouldTrace(TraceEventType eventType) => Switch.ShouldTrace(eventType);

        /// <summary> Writes an information message (Mono's own TraceInformation writes nothing). </summary>
        public new void TraceInformation(string message) => TraceEvent(TraceEventType.Information, 0, message);

        /// <summary> Writes a formatted information message. </summary>
        public new void TraceInformation(string format, params object[] args) => TraceEvent(TraceEventType.Information, 0, format, args);

        /// <summary> Writes a verbose message. </summary>
        public void TraceVerbose(string message) => TraceEvent(TraceEventType.Verbose, 0, message);

        /// <summary> Writes an error message. </summary>
        public void TraceError(string message) => TraceEvent(TraceEventType.Error, 0, message);

        /// <summary> Writes a message of the given type. </summary>
        public void TraceEvent(TraceEventType eventType, string message) => TraceEvent(eventType, 0, message);

        /// <summary> Writes an information message prefixed with the calling member's name. </summary>
        public void TraceCaller(string message, [CallerMemberName] string caller = "") =>
            TraceCaller(TraceEventType.Information, message, caller);

        /// <summary> Writes a message of the given type prefixed with the calling member's name. </summary>
        public void TraceCaller(TraceEventType eventType, string message, [CallerMemberName] string caller = "") =>
            TraceEvent(eventType, 0, caller + ": " + message);

        /// <summary> Writes the whole exception as an error, prefixed with the calling member's name. </summary>
        public void TraceException(Exception e, [CallerMemberName] string caller = "") =>
            TraceException(e, ExceptionDetails.Full, caller);

        /// <summary> Writes the exception as an error, as fully as <paramref name="details"/> asks. </summary>
        public void TraceException(Exception e, ExceptionDetails details, [CallerMemberName] string caller = "") =>
            TraceEvent(TraceEventType.Error, 0, caller + ": " + (details == ExceptionDetails.Full ? e.ToString() : e.GetType().Name + ": " + e.Message));
    }
}
