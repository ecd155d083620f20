// Written from its callers: the project's Logger, which the first commit uses but does
// not hold. Lines go to the log file set through Instance.File (lines logged before that are kept
// and written then) and to EventLogged subscribers (LogFrm).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PelreLia.Util
{
    public sealed class Logger
    {
        public enum Level
        {
            Trace = 0,
            Info = 1,
            Warn = 2,
            Error = 3,
            None
        }

        public sealed class Event
        {
            public Level Level { get; }
            public string Line { get; }

            public Event(Level level, string line)
            {
                Level = level;
                Line = line;
            }
        }

        /// <summary>
        /// Lines kept while no file is set; older ones are dropped past this count.
        /// </summary>
        private const int MAX_PENDING = 10000;

        public static Logger Instance { get; } = new Logger();

        /// <summary>
        /// Raised on the logging thread, under the logger's lock, so subscribers see lines in order.
        /// </summary>
        public event Action<Event> EventLogged;

        private readonly object sync = new object();
        private readonly Queue<string> pending = new Queue<string>();
        private FileInfo file;
        private StreamWriter writer;
        private bool stopped;

        private Logger()
        {
        }

        /// <summary>
        /// Setting it opens the file for appending and writes the lines logged so far.
        /// </summary>
        public FileInfo File
        {
            get { return file; }
            set
            {
                lock (sync)
                {
                    writer?.Dispose();
                    writer = null;
                    file = value;
                    if (value == null)
                    {
                        return;
                    }
                    value.Directory?.Create();
                    writer = new StreamWriter(value.FullName, true, new UTF8Encoding(false)) { AutoFlush = true };
                    while (pending.Count > 0)
                    {
                        writer.WriteLine(pending.Dequeue());
                    }
                    stopped = false;
                }
            }
        }

        /// <summary>
        /// Closes the file. Later lines still reach EventLogged but not the file.
        /// </summary>
        public void Stop()
        {
            lock (sync)
            {
                writer?.Dispose();
                writer = null;
                stopped = true;
            }
        }

        private void Write(Level level, string message, Exception ex)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level.ToString().ToUpperInvariant(),-5} {message}";
            if (ex != null)
            {
                line += Environment.NewLine + ex;
            }
            lock (sync)
            {
                try
                {
                    if (writer != null)
                    {
                        writer.WriteLine(line);
                    }
                    else if (!stopped)
                    {
                        pending.Enqueue(line);
                        if (pending.Count > MAX_PENDING)
                        {
                            pending.Dequeue();
                        }
                    }
                }
                catch (IOException)
                {
                    // A full or vanished disk must not take the caller down.
                }
                try
                {
                    EventLogged?.Invoke(new Event(level, line));
                }
                catch (Exception)
                {
                    // A failing subscriber must not take the caller down either.
                }
            }
        }

        /// <summary>
        /// The text is formatted only when arguments are given, so a plain message may hold braces.
        /// </summary>
        private static void Log(Level level, string format, object[] args)
        {
            var message = format ?? "";
            if (args != null && args.Length > 0)
            {
                try
                {
                    message = string.Format(format, args);
                }
                catch (FormatException)
                {
                    message = format + " [" + string.Join(", ", args) + "]";
                }
            }
            Instance.Write(level, message, null);
        }

        public static void Info(string format, params object[] args) => Log(Level.Info, format, args);
        public static void Warn(string format, params object[] args) => Log(Level.Warn, format, args);
        public static void Error(string format, params object[] args) => Log(Level.Error, format, args);

        public static void Warn(string message, Exception ex) => Instance.Write(Level.Warn, message, ex);
        public static void Error(string message, Exception ex) => Instance.Write(Level.Error, message, ex);

        // Developer diagnostics: all logged at Trace level, whatever their name says.
        public static void Debug(string format, params object[] args) => Log(Level.Trace, format, args);
        public static void DebugDebug(string format, params object[] args) => Log(Level.Trace, format, args);
        public static void DebugInfo(string format, params object[] args) => Log(Level.Trace, format, args);
        public static void DebugWarn(string format, params object[] args) => Log(Level.Trace, format, args);
        public static void DebugError(string format, params object[] args) => Log(Level.Trace, format, args);
    }
}
