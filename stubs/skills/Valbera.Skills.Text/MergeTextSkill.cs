// Stand-in for a skill plug-in (merging text files), which can't be had: loaded by the engine from its NuGet package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Valbera.Integration;

namespace Valbera.Skills.Text
{
    /// <summary>
    /// Merges several text files into one, in the order given; parameter "Separator" is a line put between files.
    /// The output takes the first file's extension.
    /// </summary>
    public class MergeTextSkill : AbstractSkill
    {
        public override async Task<IList<string>> ProcessAsync(IList<FileInput> inputs, ParameterModel model, Func<string, string> getOutputPath, IProgress<int> progress, CancellationToken token)
        {
            var separator = model["Separator"] as string;
            var merged = new StringBuilder();
            for (var i = 0; i < inputs.Count; i++)
            {
                token.ThrowIfCancellationRequested();
                if (i > 0)
                {
                    if (merged.Length > 0 && merged[merged.Length - 1] != '\n')
                        merged.Append(Environment.NewLine);
                    if (!string.IsNullOrEmpty(separator))
                        merged.Append(separator).Append(Environment.NewLine);
                }
                merged.Append(File.ReadAllText(await inputs[i].GetContentPathAsync()));
                progress?.Report((i + 1) * 100 / inputs.Count);
            }
            var extension = Path.GetExtension(inputs[0].Path).TrimStart('.');
            var outputPath = getOutputPath(string.IsNullOrEmpty(extension) ? "txt" : extension);
            File.WriteAllText(outputPath, merged.ToString(), new UTF8Encoding(false));
            return new[] { outputPath };
        }
    }
}
