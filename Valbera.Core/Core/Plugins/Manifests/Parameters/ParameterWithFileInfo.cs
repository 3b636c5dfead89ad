using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valbera.Integration;

namespace Valbera.Core.Plugins.Manifests.Parameters
{
    /// <summary>
    /// A parameter that describes an input file: the first of the model's "InputFiles" when it is reset, and the
    /// main window's first input file when the files change.
    /// </summary>
    public abstract class ParameterWithFileInfo : AbstractParameter
    {
        public virtual FileInfo SourceFileInfo { get; set; }

        public override void Reset(ParameterModel model)
        {
            base.Reset(model);
            SourceFileInfo = (model["InputFiles"] as IEnumerable<FileInput>)?.FirstOrDefault() is FileInput input ? new FileInfo(input.Path) : null;
        }
    }
}
