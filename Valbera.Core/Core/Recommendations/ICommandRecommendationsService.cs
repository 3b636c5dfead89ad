using System.Collections.Generic;
using System.Threading.Tasks;

namespace Valbera.Core.Recommendations
{
    public interface ICommandRecommendationsService
    {
        Task<CommandRecommendations> GetCommandRecommendations(CommandRecommendationsService.CommandRecommendationsQuery query);
    }

    public class CommandRecommendations
    {
        /// <summary>How many commands the file types have in all.</summary>
        public int TotalCount { get; set; }
        /// <summary>Recommended commands by category.</summary>
        public IDictionary<string, IEnumerable<CommandRecommendation>> Commands { get; set; }
    }

    public class CommandRecommendation
    {
        public string Text { get; set; }
        /// <summary>TRUE for a command offered to raise interest (e.g. a cloud skill) rather than a usual one.</summary>
        public bool IsInterest { get; set; }
    }
}
