using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Valbera.Core.Plugins.Manifests.Extensions;

namespace Valbera.Core.Plugins.Manifests.Commands
{
    /// <summary>
    /// A command phrase (e.g. "convert to png") matched to a skill, with the options the phrase implies
    /// (e.g. TargetType = png) that callers copy into the parameter model.
    /// </summary>
    public class CommandMatch
    {
        /// <summary>The skill's full id (the same as the blueprint alternative's FullId).</summary>
        public string SkillId { get; set; }
        public double Weight { get; set; }
        public string Category { get; set; }
        public string Match { get; set; }
        /// <summary>TRUE if <see cref="Match"/> is the phrase the skill presents itself with.</summary>
        public bool IsPresentation { get; set; }
        public IDictionary<string, object> Options { get; set; } = new Dictionary<string, object>();
        public bool HasOptions => Options != null && Options.Any();

        /// <summary>Reads <c>&lt;… Match Weight Category Presentation&gt;&lt;Option Key="…"&gt;value&lt;/Option&gt;…</c>.</summary>
        public static CommandMatch FromXml(XElement element, string skillId, string category)
        {
            return new CommandMatch
            {
                SkillId = skillId,
                Weight = double.TryParse(element.Attr("Weight"), NumberStyles.Float, CultureInfo.InvariantCulture, out var weight) ? weight : 0,
                Category = element.Attr("Category") ?? category,
                Match = element.Attr("Match"),
                IsPresentation = element.AttrBool("Presentation"),
                Options = element.Elements("Option").ToDictionary(e => e.Attr("Key"), e => (object)e.Value)
            };
        }

        public override string ToString() => Match;
    }
}
