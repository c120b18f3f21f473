using System;

namespace JalroTo.Logging
{
    /// <summary>
    /// Named logger; the format overloads take String.Format arguments.
    /// </summary>
    public interface ILogger
    {
        /// <summary>Detailed trace message.</summary>
        void Trace(string format, params object[] args);
        /// <summary>Debug message.</summary>
        void Debug(string format, params object[] args);
        /// <summary>Informational message.</summary>
        void Info(string format, params object[] args);
        /// <summary>Warning.</summary>
        void Warn(string format, params object[] args);
        /// <summary>Error.</summary>
        void Error(string format, params object[] args);
        /// <summary>Warning with the exception that caused it.</summary>
        void WarnException(string message, Exception exception);
        /// <summary>Error with the exception that caused it.</summary>
        void ErrorException(string message, Exception exception);
    }
}
