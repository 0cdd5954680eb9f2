// Stand-in for Prism 6 (Prism.Core), which no registry serves: only the members the tree calls.
using System.Diagnostics;

namespace Prism.Logging
{
    /// <summary> The kind of a log message. </summary>
    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn
    }

    /// <summary> The weight of a log message. </summary>
    public enum Priority
    {
        None,
        High,
        Medium,
        Low
    }

    /// <summary> Where the bootstrapper logs its steps. </summary>
    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }

    /// <summary> The default logger: writes to the trace listeners. </summary>
    internal class TraceLogger : ILoggerFacade
    {
        public void Log(string message, Category category, Priority priority) =>
            Trace.WriteLine($"{category.ToString().ToUpperInvariant()}: {message}. Priority: {priority}.");
    }
}
