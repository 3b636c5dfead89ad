/*
 * Routes log text to listeners. The static Logger methods tag the text with a level and pass it to
 * a single, lazily made LoggerContext. That context writes the message to the trace and then
 * raises LogMessageReceived with a LogMessage holding the level and the text.
 */
using System;
using System.Diagnostics;

namespace Valbera.Core
{
    public enum LogMessageType
    {
        Debug,
        Info,
        Warning,
        Error
    }

    public class LogMessage
    {
        public LogMessage(LogMessageType type, string text)
        {
            Type = type;
            Text = text;
        }

        public LogMessageType Type { get; }
        public string Text { get; }

        /// <summary>
        /// ToString gives only the text, so anything that prints a message this way drops its
        /// level.
        /// </summary>
        public override string ToString() => Text;
    }

    public class LogMessageEventArgs : EventArgs
    {
        public LogMessageEventArgs(LogMessage logMessage)
        {
            LogMessage = logMessage;
        }

        public LogMessage LogMessage { get; }
    }

    /// <summary>Hands the engine's log messages to whoever shows them (the CLI's console, the trace).</summary>
    public class LoggerContext
    {
        /// <summary>
        /// Lazy creates one shared context on the first log call, so handlers added to it receive
        /// every later message.
        /// </summary>
        public static Lazy<LoggerContext> Instance { get; } = new Lazy<LoggerContext>(() => new LoggerContext());

        public event EventHandler<LogMessageEventArgs> LogMessageReceived;

        public void Log(LogMessageType type, string text)
        {
            // The trace gets the message even when no handler is attached; the null-conditional
            // call then skips raising the event.
            Trace.WriteLine($"{type}: {text}");
            LogMessageReceived?.Invoke(this, new LogMessageEventArgs(new LogMessage(type, text)));
        }
    }

    public static class Logger
    {
        public static void Debug(string text) => LoggerContext.Instance.Value.Log(LogMessageType.Debug, text);
        public static void Info(string text) => LoggerContext.Instance.Value.Log(LogMessageType.Info, text);
        public static void Warning(string text) => LoggerContext.Instance.Value.Log(LogMessageType.Warning, text);
        public static void Error(string text) => LoggerContext.Instance.Value.Log(LogMessageType.Error, text);
    }
}
