using System.Collections.Generic;

namespace Valbera.Core
{
    /// <summary>
    /// One command of a recipe with its parameter values by parameter Id: the XElements of IParameter.SaveConfig()
    /// or plain strings.
    /// </summary>
    public class RecipeStep
    {
        public string Command { get; set; }
        public Dictionary<string, object> Parameters { get; set; } = new Dictionary<string, object>();
    }
}
