/*
 * Turns a SkillRating into one XML element and hands it to ServiceClient's XML post, reading
 * nothing back.
 */
using System.Threading.Tasks;
using System.Xml.Linq;
using Valbera.Core.Plugins;

namespace Valbera.Core.Ratings
{
    /// <summary>Posts <c>&lt;SkillRating Rating SessionId/&gt;</c> to the skills service's <c>ratings</c>.</summary>
    public class SkillRatingsService : ISkillRatingsService
    {
        public async Task PostSkillRating(SkillRating rating)
        {
            // Any exception from the post surfaces through the returned task.
            await ServiceClient.PostXmlAsync(ServiceClient.GetUrl("ratings"),
                new XElement("SkillRating", new XAttribute("Rating", rating.Rating), new XAttribute("SessionId", rating.SessionId))).ConfigureAwait(false);
        }
    }
}
