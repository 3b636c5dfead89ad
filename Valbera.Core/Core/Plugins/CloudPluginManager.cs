using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Valbera.Core.Plugins.Manifests.Extensions;
using Valbera.Core.Search;

namespace Valbera.Core.Plugins
{
    /// <summary>
    /// Asks the skills service (Settings.ServerUrl, or <c>blueprintUrl</c> for blueprints) for skills.
    /// </summary>
    public class CloudPluginManager : AbstractPluginManager
    {
        private readonly string _blueprintUrl;

        /// <param name="onError">Told of errors that are not thrown to the caller (e.g. of the search).</param>
        /// <param name="blueprintUrl">Replaces the service's blueprint URL; null for the default.</param>
        public CloudPluginManager(Action<object, Exception> onError, string blueprintUrl)
        {
            _blueprintUrl = string.IsNullOrEmpty(blueprintUrl) ? null : blueprintUrl;
            SearchEngine = new SearchEngine(onError);
        }

        public override SearchEngine SearchEngine { get; }

        /// <summary>GET blueprint?command=…(one per recipe step)&amp;fileTypes=a;b&amp;lang&amp;forceCloud&amp;alternatives.</summary>
        public override async Task<Blueprint> GetBlueprintAsync(Recipe recipe, string[] fileTypeIds, string lang, bool forceCloud, bool withAlternatives)
        {
            var query = recipe.Sequence.Select(e => ("command", e.Command))
                .Concat(new[] { ("fileTypes", string.Join(";", fileTypeIds)), ("lang", lang), ("forceCloud", forceCloud.ToString()), ("alternatives", withAlternatives.ToString()) })
                .ToArray();
            var url = _blueprintUrl != null ? ServiceClient.AppendQuery(_blueprintUrl, query) : ServiceClient.GetUrl("blueprint", query);
            var xml = await ServiceClient.GetXmlAsync(url).ConfigureAwait(false);
            return new Blueprint(xml.ToString());
        }

        /// <summary>GET categories?fileTypes&amp;lang: <c>&lt;Categories&gt;&lt;Category Name&gt;&lt;Skill Command Label Description/&gt;…</c>.</summary>
        public override async Task<IEnumerable<SkillCategory>> GetCategoryListAsync(string[] fileTypeIds, string lang)
        {
            var xml = await ServiceClient.GetXmlAsync(ServiceClient.GetUrl("categories", ("fileTypes", string.Join(";", fileTypeIds)), ("lang", lang))).ConfigureAwait(false);
            return xml.Elements("Category").Select(e => new SkillCategory
            {
                Category = e.Attr("Name"),
                Skills = e.Elements("Skill").Select(s => new SkillReference { Command = s.Attr("Command"), Label = s.Attr("Label"), Description = s.Attr("Description") }).ToList()
            }).ToList();
        }
    }
}
