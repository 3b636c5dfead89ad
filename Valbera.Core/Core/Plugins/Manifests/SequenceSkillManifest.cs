/*
 * Builds a skill that chains other skills. The manifest resolves each Step element to a skill
 * manifest and collects its Option values. GetSkillAsync creates one skill per step, in step
 * order, so index i in SequenceSkill's two lists refers to the same step. ProcessAsync runs the
 * steps in turn. Each step gets a fresh model built from its defaults and current inputs, and its
 * parameters are reset and written into that model. The inputs are split into batches by
 * cardinality. Outputs go to temporary folders, except for the last step, and become the next
 * step's inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Valbera.Core.Plugins.Manifests.Extensions;
using Valbera.Integration;

namespace Valbera.Core.Plugins.Manifests
{
    /// <summary>
    /// A recipe of several steps run as one skill: <c>&lt;Skill Kind="Sequence"&gt;&lt;Step FullId&gt;&lt;Option Key&gt;…</c>,
    /// each step's outputs being the next step's inputs.
    /// </summary>
    public class SequenceSkillManifest : AbstractSkillManifest
    {
        public IList<SequenceStep> SequenceSteps { get; }

        public SequenceSkillManifest(XElement element, Func<string, AbstractSkillManifest> getSkill) : base(element)
        {
            // ToDictionary throws on two Option elements with the same Key, and each option value
            // is kept as its element text.
            SequenceSteps = element.Elements("Step").Select(e => new SequenceStep(getSkill(e.Attr("FullId")),
                e.Elements("Option").ToDictionary(o => o.Attr("Key"), o => (object)o.Value))).ToList();
        }

        /// <summary>
        /// The sequence counts as a cloud skill if any one step is.
        /// </summary>
        public override bool GetIsCloudSkill() => SequenceSteps.Any(e => e.Manifest.GetIsCloudSkill());

        public override async Task<AbstractSkill> GetSkillAsync()
        {
            var skills = new List<AbstractSkill>();
            foreach (var step in SequenceSteps)
            {
                // Skills are created one after another and appended in step order, keeping the
                // indexes aligned with SequenceSteps.
                skills.Add(await step.Manifest.GetSkillAsync().ConfigureAwait(false));
            }
            return new SequenceSkill(SequenceSteps, skills);
        }
    }

    /// <summary>
    /// Pairs a step's skill manifest with the values its parameters start from.
    /// </summary>
    public class SequenceStep
    {
        public SequenceStep(AbstractSkillManifest manifest, IDictionary<string, object> parameterDefaults)
        {
            Manifest = manifest;
            ParameterDefaults = parameterDefaults;
        }

        public AbstractSkillManifest Manifest { get; }
        /// <summary>The step's values (command options, then the recipe step's parameters) its parameters reset to.</summary>
        public IDictionary<string, object> ParameterDefaults { get; }
    }

    /// <summary>Runs the steps of a <see cref="SequenceSkillManifest"/>; intermediate files go to the temp folder.</summary>
    public class SequenceSkill : AbstractSkill
    {
        private readonly IList<SequenceStep> _steps;
        private readonly IList<AbstractSkill> _skills;

        public SequenceSkill(IList<SequenceStep> steps, IList<AbstractSkill> skills)
        {
            _steps = steps;
            _skills = skills;
        }

        public override async Task PrepareResources(CancellationToken token, IProgress<int> progress)
        {
            foreach (var skill in _skills)
            {
                // Each step prepares its resources in turn without progress reports; 100 is
                // reported only after the last finishes.
                await skill.PrepareResources(token, null).ConfigureAwait(false);
            }
            progress?.Report(100);
        }

        public override async Task<IList<string>> ProcessAsync(IList<FileInput> inputs, ParameterModel model, Func<string, string> getOutputPath, IProgress<int> progress, CancellationToken token)
        {
            IList<string> outputs = null;
            for (var i = 0; i < _steps.Count; i++)
            {
                token.ThrowIfCancellationRequested();
                var step = _steps[i];
                // The defaults are copied into a new dictionary per step, so adding InputFiles
                // never changes the shared step defaults.
                var stepModel = new ParameterModel(new Dictionary<string, object>(step.ParameterDefaults) { ["InputFiles"] = inputs.ToArray() });
                await _skills[i].PrepareDefaults(stepModel).ConfigureAwait(false);
                // Reset comes before WriteValues, so each parameter first takes the model's value
                // or its default and then writes its value back.
                step.Manifest.Parameters.ForEach(e => e.Reset(stepModel));
                step.Manifest.Parameters.ForEach(e => e.WriteValues(stepModel));
                var isLast = i == _steps.Count - 1;
                var cardinality = step.Manifest.Cardinality(stepModel);
                // One-to-one skills get one batch per input file; two-to-one and any-to-one skills
                // get all inputs as a single batch.
                var oneByOne = !cardinality.IsAtLeastTwoToOne && !cardinality.IsAtLeastXToOne;
                var batches = oneByOne ? inputs.Select(e => (IList<FileInput>)new[] { e }).ToList() : new List<IList<FileInput>> { inputs };
                outputs = new List<string>();
                for (var b = 0; b < batches.Count; b++)
                {
                    var first = batches[b][0];
                    // Each batch gets its own folder, so outputs named after the same input name
                    // in different batches cannot collide.
                    var directory = Path.Combine(IntegrationUtils.GetTempDirectoryPath(), "sequence", Guid.NewGuid().ToString("N"));
                    Func<string, string> stepOutputPath = isLast ? getOutputPath : extension =>
                    {
                        Directory.CreateDirectory(directory);
                        // The folder is created only when the skill asks for a path; the file is
                        // named after the batch's first input plus the extension it passes.
                        return Path.Combine(directory, Path.GetFileNameWithoutExtension(first.Path) + "." + extension);
                    };
                    foreach (var output in await _skills[i].ProcessAsync(batches[b], stepModel, stepOutputPath, null, token).ConfigureAwait(false))
                    {
                        outputs.Add(output);
                    }
                }
                // With three steps this reports 33, 66 and 100.
                progress?.Report((i + 1) * 100 / _steps.Count);
                // ToList runs before the assignment, so inputs[0] is still the step's first input;
                // "a.PNG" becomes a FileInput with extension "png".
                inputs = outputs.Select(e => new FileInput(e, Path.GetExtension(e).TrimStart('.').ToLowerInvariant(), inputs[0].Folder, inputs[0].Tag)).ToList();
            }
            return outputs;
        }
    }
}
