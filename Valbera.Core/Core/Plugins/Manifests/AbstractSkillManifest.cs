using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Valbera.Core.Plugins.Manifests.Commands;
using Valbera.Core.Plugins.Manifests.Extensions;
using Valbera.Core.Plugins.Manifests.Parameters;
using Valbera.Core.Properties;
using Valbera.Integration;

namespace Valbera.Core.Plugins.Manifests
{
    public delegate void SkillEventHandler(string eventName, string data);

    /// <summary>
    /// What the skills service says about one skill (a <c>&lt;Skill&gt;</c> element of a blueprint):
    /// texts, file types, commands, parameters, related skills, and how to get the skill itself.
    /// </summary>
    public abstract class AbstractSkillManifest
    {
        public string FullId { get; }
        public string Title { get; }
        public string Description { get; }
        public string HelpText { get; }
        public string Url { get; }
        public bool ShowAdvancedOutput { get; }
        public string DefaultPathTemplate { get; }
        /// <summary>Ids of the file types the skill accepts.</summary>
        public IList<string> FileTypes { get; }
        public IList<CommandMatch> Commands { get; }
        public List<IParameter> Parameters { get; }
        public IEnumerable<RelatedSkill> Related { get; }
        protected CardinalityKind CardinalityKind { get; }

        /// <summary>Usage events of the skill (event name, data) for telemetry.</summary>
        public event SkillEventHandler SkillEvent;

        protected AbstractSkillManifest(XElement element)
        {
            FullId = element.Attr("FullId");
            Title = element.Attr("Title");
            Description = element.Text("Description");
            HelpText = element.Text("HelpText");
            Url = element.Attr("Url");
            ShowAdvancedOutput = element.AttrBool("ShowAdvancedOutput");
            DefaultPathTemplate = element.Attr("DefaultPathTemplate") ?? Resources.DefaultPathTemplate;
            FileTypes = element.Element("FileTypes").Words().ToList();
            Commands = element.Element("Commands")?.Elements("Command").Select(e => CommandMatch.FromXml(e, FullId, element.Attr("Category"))).ToList() ?? new List<CommandMatch>();
            Parameters = element.Element("Parameters")?.Elements().Select(AbstractParameter.Create).ToList() ?? new List<IParameter>();
            Related = element.Elements("Related").Select(e => new RelatedSkill(e.Attr("Command"), e.Attr("Text"), e.Attr("ShowIf"))).ToList();
            CardinalityKind = Enum.TryParse<CardinalityKind>(element.Attr("Cardinality"), out var kind) ? kind : CardinalityKind.OneToOne;
        }

        /// <summary>Gets the skill itself, ready to run. Throws <see cref="ArgumentException"/> if it can't be had.</summary>
        public abstract Task<AbstractSkill> GetSkillAsync();

        /// <summary>TRUE if the skill runs on the service rather than on this machine.</summary>
        public virtual bool GetIsCloudSkill() => false;

        public virtual bool CanHandleFileType(string fileTypeId) => FileTypes.Contains(fileTypeId, StringComparer.OrdinalIgnoreCase);

        /// <summary>The skill's presentation phrase for the given options, e.g. "convert to png" for TargetType = png.</summary>
        public CommandMatch GetPresentationMatch(IDictionary<string, object> options)
        {
            options ??= new Dictionary<string, object>();
            return Commands.Where(e => e.IsPresentation)
                .FirstOrDefault(e => e.Options.All(o => options.TryGetValue(o.Key, out var value) && Equals(value?.ToString(), o.Value?.ToString())));
        }

        public virtual SkillCardinality Cardinality(ParameterModel model) => new SkillCardinality(CardinalityKind);

        protected void OnSkillEvent(string eventName, string data)
        {
            SkillEvent?.Invoke(eventName, data);
        }

        /// <summary>Reads a manifest; <paramref name="getSkill"/> gives the manifests a sequence refers to.</summary>
        public static AbstractSkillManifest FromXml(XElement element, Func<string, AbstractSkillManifest> getSkill)
        {
            switch (element.Attr("Kind"))
            {
                case "Sequence": return new SequenceSkillManifest(element, getSkill);
                case "Cloud": return new CloudSkillManifest(element);
                default: return new NugetSkillManifest(element);
            }
        }
    }

    public class RelatedSkill
    {
        public RelatedSkill(string command, string text, string showIfExpression)
        {
            Command = command;
            Text = text;
            ShowIfExpression = showIfExpression;
        }

        public string Command { get; }
        public string Text { get; }
        public string ShowIfExpression { get; }
    }
}
