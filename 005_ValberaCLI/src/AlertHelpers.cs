using System;
using System.Xml.Linq;
using Valbera.Core;

namespace Valbera.CLI
{
    /// <summary>
    /// Console output of errors and log messages by log level. In headless mode standard output carries only the
    /// results XML, or else the first error as &lt;Error Message="…"/&gt;, written when the process exits.
    /// </summary>
    public static class AlertHelpers
    {
        private static string _headlessError;

        /// <summary>Set once the results XML is made; the headless error is then not written.</summary>
        internal static bool HasResults { get; set; }

        /// <summary>The log level parsed so far, for errors shown without arguments.</summary>
        internal static LogLevel DefaultLogLevel { get; set; }

        public static void ShowException(Exception exception, CliArguments arguments)
        {
            ShowError(exception.Message, arguments);
        }

        public static void ShowExceptionIfDebug(Exception exception, CliArguments arguments)
        {
            if (CoreUtils.IsDebugMode())
                ShowException(exception, arguments);
        }

        public static void ShowLogMessage(CliArguments arguments, LogMessage message)
        {
            var level = GetLevel(arguments);
            if (message.Type == LogMessageType.Error)
                ShowError(message.Text, arguments);
            else if (level == LogLevel.Headless || level == LogLevel.Quiet)
                return;
            else if (message.Type == LogMessageType.Warning)
                Write(message.Text, ConsoleColor.Yellow);
            else if (message.Type == LogMessageType.Info || level == LogLevel.Verbose)
                Write(message.Text, ConsoleColor.Gray);
        }

        private static void ShowError(string message, CliArguments arguments)
        {
            if (GetLevel(arguments) != LogLevel.Headless)
            {
                Write(message, ConsoleColor.Red, true);
                return;
            }
            if (_headlessError == null)
                AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
                {
                    if (!HasResults)
                        Console.WriteLine(new XElement("Error", new XAttribute("Message", _headlessError)));
                };
            _headlessError ??= message;
        }

        private static LogLevel GetLevel(CliArguments arguments) => arguments?.LogLevel ?? DefaultLogLevel;

        private static void Write(string text, ConsoleColor color, bool error = false)
        {
            var oldColor = Console.ForegroundColor;
            Console.ForegroundColor = color;
            (error ? Console.Error : Console.Out).WriteLine(text);
            Console.ForegroundColor = oldColor;
        }
    }
}
