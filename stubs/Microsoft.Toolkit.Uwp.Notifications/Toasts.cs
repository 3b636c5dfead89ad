// Stand-in for Microsoft.Toolkit.Uwp.Notifications (Windows toast notifications), which cannot be used here.
// Only the members the agent calls. Show() appends the toast's text to toasts.log in the user's
// application-data Valbera folder, so a run can be read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public interface IToastButton
    {
    }

    public class ToastButton : IToastButton
    {
        public string Content { get; private set; }
        public ToastArguments Arguments { get; } = new ToastArguments();

        public ToastButton SetContent(string content)
        {
            Content = content;
            return this;
        }

        public ToastButton AddArgument(string key, string value)
        {
            Arguments.Add(key, value);
            return this;
        }

        /// <summary>
        /// This does nothing in this stub, whereas the toolkit's version makes the button activate
        /// the app in the background.
        /// </summary>
        public ToastButton SetBackgroundActivation()
        {
            return this;
        }
    }

    /// <summary>Arguments written as <c>key=value;key=value</c>.</summary>
    public class ToastArguments
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public void Add(string key, string value) => _values[key] = value;

        public bool Contains(string key) => _values.ContainsKey(key);

        public string Get(string key) => _values[key];

        public static ToastArguments Parse(string text)
        {
            var arguments = new ToastArguments();
            foreach (var pair in (text ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var index = pair.IndexOf('=');
                arguments.Add(index < 0 ? pair : pair.Substring(0, index), index < 0 ? null : pair.Substring(index + 1));
            }
            return arguments;
        }

        public override string ToString() => string.Join(";", _values.Select(e => e.Key + "=" + e.Value));
    }

    public class ToastContentBuilder
    {
        private static readonly object _lock = new object();
        private readonly List<string> _texts = new List<string>();
        private readonly List<ToastButton> _buttons = new List<ToastButton>();

        public ToastContentBuilder AddText(string text)
        {
            _texts.Add(text);
            return this;
        }

        public ToastContentBuilder AddButton(IToastButton button)
        {
            _buttons.Add((ToastButton)button);
            return this;
        }

        public void Show()
        {
            var line = $"{DateTime.Now:s} {string.Join(" | ", _texts)}"
                       + string.Concat(_buttons.Select(e => $" [{e.Content}: {e.Arguments}]"));
            var path = ToastNotificationManagerCompat.LogPath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            lock (_lock)
                File.AppendAllText(path, line + Environment.NewLine);
        }
    }

    public class ToastNotificationActivatedEventArgsCompat : EventArgs
    {
        public string Argument { get; set; }
    }

    public delegate void OnActivated(ToastNotificationActivatedEventArgsCompat e);

    public class ToastNotificationHistoryCompat
    {
        /// <summary>
        /// The body is empty here, whereas the toolkit removes the app's toasts from the
        /// notification history.
        /// </summary>
        public void Clear()
        {
        }
    }

    public static class ToastNotificationManagerCompat
    {
        internal static string LogPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valbera", "toasts.log");

        /// <summary>
        /// Nothing in this stub raises the event, since no toast is shown to be clicked; the
        /// toolkit raises it when the user activates a toast or one of its buttons.
        /// </summary>
        public static event OnActivated OnActivated;

        public static ToastNotificationHistoryCompat History { get; } = new ToastNotificationHistoryCompat();
    }
}
