using Valbera.Core;
using Valbera.Core.PathTemplates;

namespace Valbera.Integration
{
    /// <summary>
    /// Where and under which names a run writes its outputs.
    /// </summary>
    public class RunModel
    {
        public string CommandText { get; set; }
        /// <summary>A folder, or <see cref="PathTemplateParserConstants.OutputDirectoryToken"/> for each input's own folder.</summary>
        public string OutputDirectory { get; set; }
        public OutputFileNameConflictStrategies OutputFileNameConflictStrategy { get; set; }
        public PathTemplate PathTemplate { get; set; }
    }
}
