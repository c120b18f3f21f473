using System;
using System.Collections.Generic;
using System.Linq;

namespace JalroTo.Logging
{
    /// <summary>
    /// Formats a sequence (e.g. a hash) for a log line.
    /// </summary>
    public static class LogExtensions
    {
        /// <summary>Items joined by separator between prefix and suffix.</summary>
        public static string Log<T>(this IEnumerable<T> items, string prefix, string separator, string suffix)
        {
            if (items == null)
                return "null";
            return prefix + String.Join(separator, items.Select(i => Convert.ToString(i))) + suffix;
        }

        /// <summary>Items formatted one by one and joined without separator.</summary>
        public static string Log<T>(this IEnumerable<T> items, Func<T, string> format)
        {
            if (items == null)
                return "null";
            return String.Concat(items.Select(format));
        }
    }
}
