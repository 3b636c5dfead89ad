using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Valbera.Core.Plugins.Manifests.Extensions
{
    /// <summary>
    /// Reading of the skills service's XML (blueprints, manifests, lists).
    /// </summary>
    public static class XmlExtensions
    {
        public static string Attr(this XElement element, string name) => (string)element?.Attribute(name);

        public static bool AttrBool(this XElement element, string name) => bool.TryParse(element.Attr(name), out var value) && value;

        /// <summary>Space- or semicolon-separated values of an element, e.g. <c>&lt;FileTypes&gt;png jpg&lt;/FileTypes&gt;</c>.</summary>
        public static IEnumerable<string> Words(this XElement element) =>
            (element?.Value ?? "").Split(new[] { ' ', ';', '\n', '\r', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);

        public static string Text(this XElement parent, string name) => parent.Element(name)?.Value.Trim();
    }
}
