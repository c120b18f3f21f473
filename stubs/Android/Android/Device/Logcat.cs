// Part of the stand-in device (no Android API): its log. As Android keeps an app's output in the logcat buffer, the
// device keeps the lines the app writes to its console, for Runtime.Exec("logcat ...").
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Android.Device
{
    /// <summary>The device's log buffer, filled from the app's console output.</summary>
    public static class Logcat
    {
        private const int Capacity = 10000;
        private static readonly Queue<string> lines = new Queue<string>();

        /// <summary>From now on, every line written to the console is also kept in the log.</summary>
        public static void Start()
        {
            Console.SetOut(new LoggingWriter(Console.Out));
            Console.SetError(new LoggingWriter(Console.Error));
        }

        internal static string Dump()
        {
            lock (lines)
            {
                return string.Join("\n", lines) + (lines.Count > 0 ? "\n" : "");
            }
        }

        private static void Add(string line)
        {
            lock (lines)
            {
                if (lines.Count == Capacity)
                {
                    lines.Dequeue();
                }
                lines.Enqueue(DateTime.Now.ToString("MM-dd HH:mm:ss.fff") + " " + line);
            }
        }

        private sealed class LoggingWriter : TextWriter
        {
            private readonly TextWriter console;
            private readonly StringBuilder line = new StringBuilder();

            public LoggingWriter(TextWriter console)
            {
                this.console = console;
            }

            public override Encoding Encoding
            {
                get { return console.Encoding; }
            }

            public override void Write(string value)
            {
                console.Write(value);
                foreach (char c in value ?? "")
                {
                    Keep(c);
                }
            }

            public override void Write(char value)
            {
                console.Write(value);
                Keep(value);
            }

            private void Keep(char value)
            {
                if (value == '\n')
                {
                    Add(line.ToString().TrimEnd('\r'));
                    line.Clear();
                }
                else
                {
                    line.Append(value);
                }
            }

            public override void Flush()
            {
                console.Flush();
            }
        }
    }
}
