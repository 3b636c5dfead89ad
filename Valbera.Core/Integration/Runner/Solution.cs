using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Valbera.Core;
using Valbera.Core.Plugins;
using Valbera.Core.Plugins.Manifests;

namespace Valbera.Integration
{
    /// <summary>
    /// The chosen skill of a blueprint with its jobs: one job per input, or one job with all inputs when the
    /// skill takes many inputs to one output.
    /// </summary>
    public class Solution
    {
        public Solution(IEnumerable<FileInput> inputs, Blueprint blueprint, string fullId, ParameterModel model)
        {
            SkillId = fullId;
            Manifest = blueprint.GetSkill(fullId);
            var cardinality = Manifest.Cardinality(model);
            var inputList = inputs.ToList();
            Jobs = cardinality.IsAtLeastTwoToOne || cardinality.IsAtLeastXToOne
                ? new List<List<FileInput>> { inputList }
                : inputList.Select(e => new List<FileInput> { e }).ToList();
        }

        public string SkillId { get; }
        public AbstractSkillManifest Manifest { get; }
        /// <summary>The inputs of each job, in run order.</summary>
        public List<List<FileInput>> Jobs { get; }

        /// <summary>
        /// The credits the jobs cost this activation, as the licence service prices one job of the skill.
        /// </summary>
        public async Task<SolutionCost> CalculateSolutionCostAsync(Guid activationId)
        {
            var jobCost = await ActivationHelper.GetLicenseService().GetSkillJobCreditCostAsync(activationId, SkillId);
            return new SolutionCost { MinCredits = jobCost * Jobs.Count, MaxCredits = jobCost * Jobs.Count };
        }
    }

    public class SolutionCost
    {
        public int MinCredits { get; set; }
        public int MaxCredits { get; set; }
        public bool IsEstimate { get; set; }
    }
}
