// Stand-in for the Exceptionless error-reporting client (not served here). Only the members the programs call.
// Events are appended to exceptionless.log in the user's application-data Valbera folder instead of being sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Exceptionless.Logging;

namespace Exceptionless.Logging
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}

namespace Exceptionless
{
    public class ExceptionlessClient
    {
        private static readonly object _lock = new object();

        public static ExceptionlessClient Default { get; } = new ExceptionlessClient();

        public string LogPath { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valbera", "exceptionless.log");

        /// <summary>Tags added to every event.</summary>
        public ISet<string> DefaultTags { get; } = new HashSet<string>();

        public EventBuilder CreateLog(string message, LogLevel level)
        {
            return new EventBuilder(this, "log", null).SetProperty("Level", level).SetMessage(message);
        }

        public void SubmitSessionEnd()
        {
            new EventBuilder(this, "sessionend", null).Submit();
        }

        internal void Write(string text)
        {
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
                    File.AppendAllText(LogPath, text);
                }
            }
            catch (Exception)
            {
                // Reporting must never fail the program.
            }
        }
    }

    public class EventBuilder
    {
        private readonly ExceptionlessClient _client;
        private readonly string _type;
        private readonly Exception _exception;
        private readonly List<string> _tags = new List<string>();
        private readonly List<KeyValuePair<string, object>> _data = new List<KeyValuePair<string, object>>();
        private string _message;
        private bool _critical;

        internal EventBuilder(ExceptionlessClient client, string type, Exception exception)
        {
            _client = client;
            _type = type;
            _exception = exception;
            _message = exception?.Message;
        }

        internal EventBuilder SetMessage(string message)
        {
            _message = message;
            return this;
        }

        /// <summary>
        /// Each object becomes one entry, and Submit prints only its top level of public
        /// properties, with nested non-sequence values given by ToString; Exceptionless instead
        /// serializes the object into the event's data.
        /// </summary>
        public EventBuilder AddObject(object data, string name = null)
        {
            _data.Add(new KeyValuePair<string, object>(name ?? data?.GetType().Name ?? "null", data));
            return this;
        }

        public EventBuilder SetProperty(string name, object value)
        {
            _data.Add(new KeyValuePair<string, object>(name, value));
            return this;
        }

        public EventBuilder AddTags(params string[] tags)
        {
            _tags.AddRange(tags.Where(t => !string.IsNullOrEmpty(t)));
            return this;
        }

        /// <summary>
        /// In this stub this only adds "critical" to the log line, whereas the Exceptionless
        /// builder adds the Critical tag to the event.
        /// </summary>
        public EventBuilder MarkAsCritical()
        {
            _critical = true;
            return this;
        }

        public void Submit()
        {
            var text = new StringBuilder();
            text.Append($"{DateTime.Now:O} {_type}{(_critical ? " critical" : "")}: {_message}");
            var tags = _client.DefaultTags.Concat(_tags).ToList();
            if (tags.Any())
                text.Append($" [{string.Join(", ", tags)}]");
            text.AppendLine();
            foreach (var item in _data)
                text.AppendLine($"  {item.Key} = {Describe(item.Value)}");
            if (_exception != null)
                text.AppendLine("  " + _exception.ToString().Replace(Environment.NewLine, Environment.NewLine + "  "));
            _client.Write(text.ToString());
        }

        /// <summary>Strings and values as they are, sequences item by item, other objects by their public properties.</summary>
        private static string Describe(object value)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value is Enum || value is Guid)
                return value?.ToString() ?? "null";
            if (value is System.Collections.IEnumerable sequence)
                return "[" + string.Join(", ", sequence.Cast<object>().Select(Describe)) + "]";
            var properties = value.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0).ToList();
            if (!properties.Any())
                return value.ToString();
            return "{ " + string.Join(", ", properties.Select(p => p.Name + " = " + SafeValue(p, value))) + " }";
        }

        private static string SafeValue(System.Reflection.PropertyInfo property, object owner)
        {
            try
            {
                var value = property.GetValue(owner);
                return value is System.Collections.IEnumerable && !(value is string) ? Describe(value) : value?.ToString() ?? "null";
            }
            catch (Exception ex)
            {
                return "(" + ex.GetType().Name + ")";
            }
        }
    }

    public static class ExceptionlessExtensions
    {
        public static EventBuilder ToExceptionless(this Exception exception)
        {
            return new EventBuilder(ExceptionlessClient.Default, "error", exception);
        }
    }
}
