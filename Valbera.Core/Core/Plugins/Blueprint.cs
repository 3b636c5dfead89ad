using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Valbera.Core.Plugins.Manifests;
using Valbera.Core.Plugins.Manifests.Commands;
using Valbera.Core.Plugins.Manifests.Extensions;

namespace Valbera.Core.Plugins
{
    /// <summary>
    /// The skills service's answer for a recipe and file types:
    /// <c>&lt;Blueprint Command&gt;&lt;Alternative FullId Match Weight Category Presentation&gt;&lt;Option Key/&gt;…&lt;/Alternative&gt;…&lt;Skill …/&gt;…&lt;/Blueprint&gt;</c>,
    /// alternatives best first.
    /// </summary>
    public class Blueprint
    {
        private readonly Dictionary<string, XElement> _skillElements;
        private readonly Dictionary<string, AbstractSkillManifest> _skills = new Dictionary<string, AbstractSkillManifest>();

        public Blueprint(string xmlBody)
        {
            XmlBody = xmlBody;
            var root = XElement.Parse(xmlBody);
            Command = root.Attr("Command");
            _skillElements = root.Elements("Skill").ToDictionary(e => e.Attr("FullId"));
            Alternatives = root.Elements("Alternative")
                .Select(e => new BlueprintAlternative(e.Attr("FullId"), CommandMatch.FromXml(e, e.Attr("FullId"), _skillElements[e.Attr("FullId")].Attr("Category"))))
                .ToList();
        }

        public string Command { get; }
        public string XmlBody { get; }
        public IList<BlueprintAlternative> Alternatives { get; }

        /// <summary>The manifest of a skill the blueprint names (one instance per blueprint).</summary>
        public AbstractSkillManifest GetSkill(string fullId)
        {
            if (!_skills.TryGetValue(fullId, out var manifest))
            {
                if (!_skillElements.TryGetValue(fullId, out var element))
                    throw new ArgumentException($"The blueprint has no skill '{fullId}'.", nameof(fullId));
                _skills[fullId] = manifest = AbstractSkillManifest.FromXml(element, GetSkill);
            }
            return manifest;
        }

        /// <summary>TRUE if one of the alternatives' skills accepts the file type.</summary>
        public bool CanHandleFileType(string fileTypeId) => Alternatives.Any(e => GetSkill(e.FullId).CanHandleFileType(fileTypeId));
    }

    public class BlueprintAlternative
    {
        public BlueprintAlternative(string fullId, CommandMatch commandMatch)
        {
            FullId = fullId;
            CommandMatch = commandMatch;
        }

        public string FullId { get; }
        public CommandMatch CommandMatch { get; }
    }
}
