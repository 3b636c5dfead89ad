using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Valbera.Integration.Preview;

namespace Valbera.Integration
{
    /// <summary>
    /// Base of every skill (plug-in): turns input files into output files.
    /// </summary>
    public abstract class AbstractSkill
    {
        /// <summary>
        /// Processes one job. For each output the skill asks <paramref name="getOutputPath"/> with the extension
        /// (without dot) for its final path, writes it and returns the paths it wrote.
        /// </summary>
        public abstract Task<IList<string>> ProcessAsync(IList<FileInput> inputs, ParameterModel model, Func<string, string> getOutputPath, IProgress<int> progress, CancellationToken token);

        /// <summary>Prepares resources such as binaries or models before the first job.</summary>
        public virtual Task PrepareResources(CancellationToken token, IProgress<int> progress)
        {
            progress?.Report(100);
            return Task.CompletedTask;
        }

        /// <summary>Lets the skill put default values for its parameters into the model.</summary>
        public virtual Task PrepareDefaults(ParameterModel model)
        {
            return Task.CompletedTask;
        }

        public virtual bool HasPreview()
        {
            return this is ISkillWithPreview;
        }

        /// <summary>A path template the skill needs for its outputs; null for none.</summary>
        public virtual string CustomPathTemplate()
        {
            return null;
        }
    }
}
