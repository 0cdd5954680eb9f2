/*
 * Checks that LlTraceSource writes to its log file only while its enabled setting is on, and what
 * TraceCaller and CodeHelper.trycatch write there.
 */
using System;
using System.IO;
using Elretra.Tools.Helpers;
using Xunit;

namespace Elretra.Tests.Helpers
{
    public class LlTraceSourceTests
    {
        /// <summary>
        /// A new GUID file name each time, so a test never reads another test's log.
        /// </summary>
        private static string NewLogPath() => Path.Combine(Path.GetTempPath(), "ElretraTests", Guid.NewGuid() + ".log");

        private static string Log(string settingName, Action<LlTraceSource> write)
        {
            var path = NewLogPath();
            var ts = new LlTraceSource("Test") { EnabledSettingName = settingName };
            ts.InitLogging(path);
            write(ts);
            ts.Close();
            // Null when no file was created, which is how a disabled source shows up.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        [Fact]
        public void WritesToItsFileOnlyWhileTheEnabledSettingIsOn()
        {
            Assert.Contains("hello", Log("TestLoggingOn", ts => ts.TraceInformation("hello")));
            Assert.Null(Log("TestLoggingOff", ts => ts.TraceInformation("hello")));
        }

        [Fact]
        public void TraceCallerRecordsTheCallingMember()
        {
            var log = Log("TestLoggingOn", ts => ts.TraceCaller("step one"));
            // The member logged is the test method, even though the call sits inside a lambda.
            Assert.Contains("TraceCallerRecordsTheCallingMember: step one", log);
        }

        [Fact]
        public void TrycatchLogsAndSwallowsTheException()
        {
            var log = Log("TestLoggingOn", ts => CodeHelper.trycatch(ts, () => throw new InvalidOperationException("boom")));
            // The test getting this far shows the exception was swallowed, not rethrown.
            Assert.Contains("TrycatchLogsAndSwallowsTheException: System.InvalidOperationException: boom", log);
        }
    }
}
