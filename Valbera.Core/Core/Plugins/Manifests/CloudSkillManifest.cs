/*
 * Builds cloud skills and runs them in a single round trip. The manifest reads RunUrl once, and
 * each GetSkillAsync call wraps it with FullId in a new CloudSkill, with no download and no skill
 * event. ProcessAsync packs the model's simple values and every input file's bytes into one
 * request, posts it, and writes each returned output to a path it gets from getOutputPath.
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
    /// A skill that runs on the skills service (attribute RunUrl): its files are sent there and its outputs come back.
    /// </summary>
    public class CloudSkillManifest : AbstractSkillManifest
    {
        public string RunUrl { get; }

        public CloudSkillManifest(XElement element) : base(element)
        {
            RunUrl = element.Attr("RunUrl");
        }

        public override bool GetIsCloudSkill() => true;

        public override Task<AbstractSkill> GetSkillAsync() => Task.FromResult<AbstractSkill>(new CloudSkill(FullId, RunUrl));
    }

    /// <summary>
    /// Runs a cloud skill: posts <c>&lt;SkillRequest SkillId&gt;&lt;Parameter Id&gt;…&lt;Input Name&gt;base64…</c> and
    /// writes each returned <c>&lt;Output Extension&gt;base64&lt;/Output&gt;</c>.
    /// </summary>
    public class CloudSkill : AbstractSkill
    {
        private readonly string _skillId;
        private readonly string _runUrl;

        public CloudSkill(string skillId, string runUrl)
        {
            _skillId = skillId;
            _runUrl = runUrl;
        }

        public override async Task<IList<string>> ProcessAsync(IList<FileInput> inputs, ParameterModel model, Func<string, string> getOutputPath, IProgress<int> progress, CancellationToken token)
        {
            // Only strings and value types are sent. Null values fail the GetType check, and other
            // reference types are left out of the request.
            var request = new XElement("SkillRequest", new XAttribute("SkillId", _skillId),
                model.Dictionary.Where(e => e.Value is string || (e.Value?.GetType().IsValueType ?? false))
                    .Select(e => new XElement("Parameter", new XAttribute("Id", e.Key), e.Value.ToString())));
            foreach (var input in inputs)
            {
                var path = await input.GetContentPathAsync().ConfigureAwait(false);
                // Each input is read whole into memory and base64-encoded. Name carries only the
                // file name, without its directory.
                request.Add(new XElement("Input", new XAttribute("Name", Path.GetFileName(path)), Convert.ToBase64String(File.ReadAllBytes(path))));
            }
            // A null RunUrl falls back to the service's run URL for the escaped skill id. The
            // cancellation token reaches only this call.
            var response = await ServiceClient.PostXmlAsync(_runUrl ?? ServiceClient.GetUrl("run/" + Uri.EscapeDataString(_skillId)), request, token).ConfigureAwait(false);
            var outputs = new List<string>();
            // A null response, or one with no Output elements, gives an empty result list.
            foreach (var output in response?.Elements("Output") ?? Enumerable.Empty<XElement>())
            {
                // getOutputPath is called once per output. If it returns the same path twice, the
                // later output overwrites the earlier one.
                var outputPath = getOutputPath(output.Attr("Extension"));
                File.WriteAllBytes(outputPath, Convert.FromBase64String(output.Value));
                outputs.Add(outputPath);
            }
            // Progress is reported only once, at the end, after all outputs are written.
            progress?.Report(100);
            return outputs;
        }
    }
}
