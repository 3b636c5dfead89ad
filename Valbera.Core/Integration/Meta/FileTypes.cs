/*
 * Loads the known file types once, on first use of List, from an XML resource embedded in the
 * assembly, and keys them by id. Each FileType element gives the id, extension, title and an
 * optional Text flag, which is false when missing. Its Pattern elements each give an offset and
 * hex bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Valbera.Integration.Meta
{
    /// <summary>The known file types by id, read from the FileTypes.xml shipped in the engine.</summary>
    public static class FileTypes
    {
        public static Lazy<IDictionary<string, FileType>> List { get; } = new Lazy<IDictionary<string, FileType>>(Load);

        /// <summary>The extension of a known type; the id itself for an unknown one.</summary>
        public static string GetExtension(string id)
        {
            // The null check keeps a null id out of TryGetValue, which would throw; a null id
            // returns null.
            return id != null && List.Value.TryGetValue(id, out var fileType) ? fileType.Extension : id;
        }

        private static IDictionary<string, FileType> Load()
        {
            using var stream = typeof(FileTypes).Assembly.GetManifestResourceStream("Valbera.Integration.Meta.FileTypes.xml");
            // A duplicate or missing Id makes ToDictionary throw, so the whole load fails.
            return XDocument.Load(stream).Root.Elements("FileType").Select(e =>
            {
                var fileType = new FileType
                {
                    Id = (string)e.Attribute("Id"),
                    Extension = (string)e.Attribute("Extension"),
                    Title = (string)e.Attribute("Title"),
                    IsText = (bool?)e.Attribute("Text") ?? false
                };
                fileType.Patterns.AddRange(e.Elements("Pattern").Select(p => ((int)p.Attribute("Offset"), ParseHex((string)p.Attribute("Hex")))));
                return fileType;
            }).ToDictionary(e => e.Id);
        }

        private static byte[] ParseHex(string hex)
        {
            // Two hex digits make one byte, e.g. "0A0B" gives {0x0A, 0x0B}.
            return Enumerable.Range(0, hex.Length / 2).Select(i => byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber)).ToArray();
        }
    }
}
