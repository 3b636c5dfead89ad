using System.Linq;
using Valbera.Integration.Meta;
using Valbera.Integration.Utils;

namespace Valbera.Core.Meta
{
    /// <summary>Words shown for a skill command such as "convert pdf to png".</summary>
    public static class MetaHelper
    {
        /// <summary>The command's first word, capitalised ("Convert"); "Process" when there is no command.</summary>
        public static string Verb(this string command)
        {
            var verb = command?.Trim().Split(' ').FirstOrDefault();
            return string.IsNullOrEmpty(verb) ? "Process" : verb.ToLowerInvariant().Capitalize();
        }

        /// <summary>The command as a title: capitalised, with file type names in upper case ("Convert PDF to PNG").</summary>
        public static string LongTitle(string command)
        {
            if (string.IsNullOrWhiteSpace(command))
                return command;
            var extensions = FileTypes.List.Value.Values.Select(t => t.Extension).ToList();
            return string.Join(" ", command.Trim().Split(' ').Select(w => extensions.Contains(w.ToLowerInvariant()) ? w.ToUpperInvariant() : w)).Capitalize();
        }
    }
}
