/*
 * Builds the recommendations URL from a CommandRecommendationsQuery, fetches the XML through
 * ServiceClient and maps it to CommandRecommendations. Each Group element becomes one dictionary
 * entry keyed by its Key, holding its Command elements as a list. The nested query class only
 * holds the five values it is constructed with.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Valbera.Core.Plugins;
using Valbera.Core.Plugins.Manifests.Extensions;

namespace Valbera.Core.Recommendations
{
    /// <summary>
    /// Asks the skills service: GET recommendations?clientKey&amp;max&amp;maxInterests&amp;fileTypes&amp;lang gives
    /// <c>&lt;Recommendations TotalCount&gt;&lt;Group Key&gt;&lt;Command Text IsInterest/&gt;…</c>.
    /// </summary>
    public class CommandRecommendationsService : ICommandRecommendationsService
    {
        public async Task<CommandRecommendations> GetCommandRecommendations(CommandRecommendationsQuery query)
        {
            // Counts are written with the invariant culture so the URL does not depend on the
            // user's locale. File type ids are joined with ';', e.g. ["a","b"] gives "a;b". A null
            // FileTypeIds list makes string.Join throw.
            var url = ServiceClient.GetUrl("recommendations",
                ("clientKey", query.ClientKey.ToString()),
                ("max", query.MaxRecommendations.ToString(CultureInfo.InvariantCulture)),
                ("maxInterests", query.MaxInterests.ToString(CultureInfo.InvariantCulture)),
                ("fileTypes", string.Join(";", query.FileTypeIds)),
                ("lang", query.Lang));
            var xml = await ServiceClient.GetXmlAsync(url).ConfigureAwait(false);
            // A missing or non-numeric TotalCount gives 0. Two groups with the same Key make
            // ToDictionary throw. ToList builds each group's list at once, so the result no longer
            // reads the XML lazily.
            return new CommandRecommendations
            {
                TotalCount = int.TryParse(xml.Attr("TotalCount"), out var count) ? count : 0,
                Commands = xml.Elements("Group").ToDictionary(e => e.Attr("Key"), e => (IEnumerable<CommandRecommendation>)e.Elements("Command")
                    .Select(c => new CommandRecommendation { Text = c.Attr("Text"), IsInterest = c.AttrBool("IsInterest") }).ToList())
            };
        }

        public class CommandRecommendationsQuery
        {
            /// <param name="maxRecommendations">Most usual commands per category.</param>
            /// <param name="maxInterests">Most interest commands in all.</param>
            public CommandRecommendationsQuery(string clientKey, int maxRecommendations, int maxInterests, List<string> fileTypeIds, string lang)
            {
                ClientKey = clientKey;
                MaxRecommendations = maxRecommendations;
                MaxInterests = maxInterests;
                FileTypeIds = fileTypeIds;
                Lang = lang;
            }

            public string ClientKey { get; }
            public int MaxRecommendations { get; }
            public int MaxInterests { get; }
            public List<string> FileTypeIds { get; }
            public string Lang { get; }
        }
    }
}
