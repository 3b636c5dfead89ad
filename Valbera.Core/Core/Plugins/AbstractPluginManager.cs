using System.Collections.Generic;
using System.Threading.Tasks;
using Valbera.Core.Search;

namespace Valbera.Core.Plugins
{
    /// <summary>
    /// Finds skills: blueprints for a recipe and file types, the skill categories for file types, and the search.
    /// </summary>
    public abstract class AbstractPluginManager
    {
        public abstract SearchEngine SearchEngine { get; }

        /// <summary>
        /// The blueprint for the recipe's commands and the input file types (sorted, distinct);
        /// <paramref name="forceCloud"/> asks for cloud skills only; <paramref name="withAlternatives"/> FALSE keeps only the best one.
        /// </summary>
        public abstract Task<Blueprint> GetBlueprintAsync(Recipe recipe, string[] fileTypeIds, string lang, bool forceCloud, bool withAlternatives);

        /// <summary>The skills that accept the file types, by category.</summary>
        public abstract Task<IEnumerable<SkillCategory>> GetCategoryListAsync(string[] fileTypeIds, string lang);
    }

    public class SkillCategory
    {
        public string Category { get; set; }
        public IEnumerable<SkillReference> Skills { get; set; }
    }

    public class SkillReference
    {
        public string Command { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
    }
}
