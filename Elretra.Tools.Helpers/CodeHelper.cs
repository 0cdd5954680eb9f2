using System;
using System.Runtime.CompilerServices;

namespace Elretra.Tools.Helpers
{
    /// <summary>
    /// Small helpers for code that must not fail.
    /// </summary>
    public static class CodeHelper
    {
        /// <summary> Runs the action and swallows any exception it throws. </summary>
        public static void trycatch(Action action) => trycatch(null, action);

        /// <summary> Runs the action; an exception it throws is logged to <paramref name="ts"/> and swallowed. </summary>
        public static void trycatch(LlTraceSource ts, Action action, [CallerMemberName] string caller = "")
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                ts?.TraceException(e, caller);
            }
        }
    }
}
