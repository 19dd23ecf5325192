// Stand-in for Prism 4 (Microsoft.Practices.Prism.Logging: the bootstrapper's logger), written from this program's callers.
using System;
using System.Globalization;

namespace Microsoft.Practices.Prism.Logging
{
    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn
    }

    public enum Priority
    {
        None,
        High,
        Medium,
        Low
    }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }

    /// <summary>The bootstrapper's default logger: one line per message on the console.</summary>
    public class TextLogger : ILoggerFacade
    {
        public void Log(string message, Category category, Priority priority)
        {
            Console.Out.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: {1}. Priority: {2}. Timestamp: {3:u}.",
                category.ToString().ToUpperInvariant(), message, priority, DateTime.Now));
        }
    }
}
