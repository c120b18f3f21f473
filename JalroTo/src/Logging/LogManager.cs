/*
 * Keeps one logger per name in a dictionary shared across threads and guarded by a lock, so the
 * same name always returns the same object. GetDefault is just GetLogger with a fixed name. Every
 * level method and both exception overloads call Write, which formats the message, adds the
 * exception text if there is one, and picks the output by level.
 */
using System;
using System.Collections.Generic;

namespace JalroTo.Logging
{
    /// <summary>
    /// Hands out one logger per name. Trace and Debug go to the debug output, Info and above to
    /// standard error, one line each: time, level, logger name, message.
    /// </summary>
    public static class LogManager
    {
        private static readonly Dictionary<string, ILogger> loggers = new Dictionary<string, ILogger>();

        /// <summary>Logger for the given name, created on first use.</summary>
        public static ILogger GetLogger(string name)
        {
            // The lookup and the add run under one lock, so two threads asking for a new name
            // together cannot both add it or corrupt the dictionary.
            lock (loggers)
            {
                ILogger logger;
                if (!loggers.TryGetValue(name, out logger))
                {
                    logger = new Logger(name);
                    loggers.Add(name, logger);
                }
                return logger;
            }
        }

        /// <summary>Logger of the application as a whole.</summary>
        public static ILogger GetDefault()
        {
            return GetLogger("JalroTo");
        }

        private class Logger : ILogger
        {
            private readonly string name;

            public Logger(string name)
            {
                this.name = name;
            }

            public void Trace(string format, params object[] args) { Write("TRACE", format, args, null); }
            public void Debug(string format, params object[] args) { Write("DEBUG", format, args, null); }
            public void Info(string format, params object[] args) { Write("INFO", format, args, null); }
            public void Warn(string format, params object[] args) { Write("WARN", format, args, null); }
            public void Error(string format, params object[] args) { Write("ERROR", format, args, null); }
            public void WarnException(string message, Exception exception) { Write("WARN", message, null, exception); }
            public void ErrorException(string message, Exception exception) { Write("ERROR", message, null, exception); }

            private void Write(string level, string format, object[] args, Exception exception)
            {
                // With no arguments the text is used as is, so a message like "{x}" prints
                // unchanged instead of throwing a FormatException. The exception overloads pass
                // null here.
                string message = (args == null || args.Length == 0) ? format : String.Format(format, args);
                // For example "14:03:07.250 WARN Net: timeout", using local time to the
                // millisecond.
                string line = String.Format("{0:HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, level, name, message);
                if (exception != null)
                    line += Environment.NewLine + exception;
                // Trace and Debug go only to the debug listeners; every other level goes to
                // standard error.
                if (level == "TRACE" || level == "DEBUG")
                    System.Diagnostics.Debug.WriteLine(line);
                else
                    Console.Error.WriteLine(line);
            }
        }
    }
}
