using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Valbera.Integration;

namespace Valbera.Core.PathTemplates
{
    public static class PathTemplateParserConstants
    {
        /// <summary>An output directory meaning "the input file's own directory".</summary>
        public const string OutputDirectoryToken = "<Directory>";
        /// <summary>The input's file name without its extension.</summary>
        public const string FileNameToken = "<FileName>";
        /// <summary>The output's extension without its dot.</summary>
        public const string ExtensionToken = "<Extension>";
        /// <summary>The folder the input keeps from its input root (<see cref="FileInput.Folder"/>).</summary>
        public const string FolderToken = "<Folder>";

        public static readonly string[] Tokens = { FileNameToken, ExtensionToken, FolderToken };
    }

    /// <summary>
    /// Reads output path templates such as "&lt;Folder&gt;\&lt;FileName&gt;-small.&lt;Extension&gt;": a relative path of
    /// literal text and tokens.
    /// </summary>
    public class PathTemplateParser
    {
        private static readonly Regex Part = new Regex("<[^<>]*>|[^<>]+|[<>]");
        /// <summary>Characters no file name may hold on Windows (separators and tokens aside).</summary>
        private static readonly char[] InvalidChars = "\"|?*:<>".Concat(Enumerable.Range(0, 32).Select(i => (char)i)).ToArray();

        /// <summary>
        /// True for a template with text or tokens only from <see cref="PathTemplateParserConstants.Tokens"/>, no
        /// characters a path can't hold, no root and no ".." folder.
        /// </summary>
        public bool Validate(string template)
        {
            return Split(template) != null;
        }

        /// <exception cref="ArgumentException">The template is not valid.</exception>
        public PathTemplate Parse(string template)
        {
            return new PathTemplate(Split(template) ?? throw new ArgumentException($"'{template}' is not a valid path template.", nameof(template)));
        }

        private static List<string> Split(string template)
        {
            if (string.IsNullOrWhiteSpace(template))
                return null;
            var parts = Part.Matches(template).Cast<Match>().Select(m => m.Value).ToList();
            foreach (var part in parts)
            {
                var isToken = part.StartsWith("<");
                if (isToken && !PathTemplateParserConstants.Tokens.Contains(part, StringComparer.OrdinalIgnoreCase)
                    || !isToken && (part.IndexOfAny(InvalidChars) >= 0 || part.Split('\\', '/').Contains("..")))
                    return null;
            }
            return template.StartsWith("\\") || template.StartsWith("/") ? null : parts;
        }
    }

    /// <summary>A parsed path template, which gives each output its path relative to the output directory.</summary>
    public class PathTemplate
    {
        private readonly List<string> _parts;

        internal PathTemplate(List<string> parts)
        {
            _parts = parts;
        }

        /// <summary>The relative path of an output of <paramref name="input"/> with <paramref name="extension"/> (without dot).</summary>
        public string Format(FileInput input, string extension)
        {
            var text = string.Concat(_parts.Select(part =>
                part.Equals(PathTemplateParserConstants.FileNameToken, StringComparison.OrdinalIgnoreCase) ? Path.GetFileNameWithoutExtension(input.Path)
                : part.Equals(PathTemplateParserConstants.ExtensionToken, StringComparison.OrdinalIgnoreCase) ? extension ?? ""
                : part.Equals(PathTemplateParserConstants.FolderToken, StringComparison.OrdinalIgnoreCase) ? input.Folder ?? ""
                : part));
            // An empty folder or extension leaves no empty folder name and no trailing dot.
            var folders = text.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (folders.Count == 0)
                return "";
            folders[folders.Count - 1] = folders[folders.Count - 1].TrimEnd('.');
            return string.Join(Path.DirectorySeparatorChar.ToString(), folders);
        }
    }
}
