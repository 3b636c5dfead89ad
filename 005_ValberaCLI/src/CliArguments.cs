using System.Collections.Generic;
using Valbera.Core;

namespace Valbera.CLI
{
    /// <summary>
    /// The parsed command line: what to run (a recipe), on which inputs, and how to report.
    /// </summary>
    public class CliArguments
    {
        /// <summary>Files, file-name wildcards, or folders ending with a separator.</summary>
        public IEnumerable<string> InputPaths { get; set; }
        public bool InputRecursive { get; set; }
        public Recipe Recipe { get; set; }
        public LogLevel LogLevel { get; set; }
        public CloudPolicy CloudPolicy { get; set; }
        public bool HideProgressBars { get; set; }
        /// <summary>Overrides the blueprint service's URL; null for the setting's.</summary>
        public string BlueprintUrl { get; set; }
    }
}
