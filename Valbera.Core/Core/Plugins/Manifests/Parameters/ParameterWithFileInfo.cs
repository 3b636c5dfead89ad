using System.IO;

namespace Valbera.Core.Plugins.Manifests.Parameters
{
    /// <summary>
    /// A parameter that describes an input file; the main window gives it the first input file.
    /// </summary>
    public abstract class ParameterWithFileInfo : AbstractParameter
    {
        public virtual FileInfo SourceFileInfo { get; set; }
    }
}
