/*
 * Tests of the CLI's run path and its argument parsing, with skill blueprints served by
 * ValberaServerFixture. RunAsync builds a job as the CLI does. It asks the plug-in manager for a
 * blueprint for the command and the inputs' file types, takes the first alternative and fills a
 * parameter model from the command's options and the skill's parameters. It then hands a Solution
 * and a RunModel to a CliRunner. The tests check the runner's results for output paths, file
 * contents and job states; others parse arguments, start the built executable or call private
 * members by reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using JalreTix;
using Valbera.CLI;
using Valbera.CLI.Progress;
using Valbera.Core;
using Valbera.Core.PathTemplates;
using Valbera.Core.Plugins;
using Valbera.Integration;
using Xunit;
using CoreJobStates = Valbera.Core.JobStates;
using JobStates = JalreTix.JobStates;

namespace Valbera.Tests
{
    /// <summary>The runner behind the CLI, begun after the licence check (Run without Prepare, any activation id).</summary>
    [Collection(TestEnvironment.SharedFiles)]
    public class CliTests : IClassFixture<ValberaServerFixture>
    {
        private readonly CloudPluginManager _manager;

        public CliTests(ValberaServerFixture server)
        {
            // Errors reported to the manager are rethrown, so a failed blueprint fetch fails the
            // test.
            _manager = new CloudPluginManager((s, ex) => throw ex, server.Url + "blueprint");
        }

        /// <summary>
        /// Wraps plain paths as inputs of one file type, with null as the third FileInput argument,
        /// which CoreTests shows is the part &lt;Folder&gt; puts out.
        /// </summary>
        private Task<CliRunner> RunAsync(string command, string type, string outputDirectory, string template, params string[] inputs) =>
            RunAsync(command, outputDirectory, template, inputs.Select(e => new FileInput(e, type, null)).ToArray());

        private async Task<CliRunner> RunAsync(string command, string outputDirectory, string template, FileInput[] inputs)
        {
            // Asks once for all distinct type ids of the inputs, for example just "jpg" for three
            // jpg files.
            var blueprint = await _manager.GetBlueprintAsync(Recipe.FromCommand(command), inputs.Select(e => e.FileTypeId).Distinct().ToArray(), "en", false, true);
            var alternative = blueprint.Alternatives.First();
            // The model starts from the options that the command match found, copied into a new
            // dictionary.
            var model = new ParameterModel(new Dictionary<string, object>(alternative.CommandMatch.Options));
            var manifest = blueprint.GetSkill(alternative.FullId);
            // Two passes over the skill's parameters: Reset for each one, then WriteValues for
            // each one, both against the same model.
            manifest.Parameters.ForEach(e => e.Reset(model));
            manifest.Parameters.ForEach(e => e.WriteValues(model));
            var runModel = new RunModel
            {
                OutputDirectory = outputDirectory,
                OutputFileNameConflictStrategy = OutputFileNameConflictStrategies.UseNextAvailableFilename,
                PathTemplate = new PathTemplateParser().Parse(template)
            };
            var solution = new Solution(inputs, blueprint, alternative.FullId, model);
            var arguments = new CliArguments { LogLevel = CLI.LogLevel.Quiet };
            var runner = new CliRunner(Guid.NewGuid(), "test", runModel, solution, model, arguments);
            await runner.Run(new ProgressBarManager(false, true), solution.Jobs.Count);
            return runner;
        }

        [Fact]
        public async Task TwoJpgsBecomeTwoPngsNamedByTheTemplateAndABrokenFileFailsAlone()
        {
            var folder = TestEnvironment.NewFolder();
            var output = Directory.CreateDirectory(Path.Combine(folder, "out")).FullName;
            var inputs = new[] { "a", "b" }.Select(name =>
            {
                var path = Path.Combine(folder, name + ".jpg");
                using (var bitmap = new Bitmap(4, 4)) bitmap.Save(path, ImageFormat.Jpeg);
                return path;
            }).Concat(new[] { Path.Combine(folder, "broken.jpg") }).ToArray();
            // The third input keeps a .jpg name but holds text, so only its job should fail.
            File.WriteAllText(inputs[2], "not an image");
            // Taking a-small.png beforehand moves a's output to "a-small (1).png", while b's
            // output keeps its plain name.
            File.WriteAllText(Path.Combine(output, "a-small.png"), "taken");

            var runner = await RunAsync("convert to png", "jpg", output, "<FileName>-small.<Extension>", inputs);

            Assert.Equal(new[] { Path.Combine(output, "a-small (1).png") }, runner.Results[0].OutputFiles);
            Assert.Equal(new[] { Path.Combine(output, "b-small.png") }, runner.Results[1].OutputFiles);
            // Both outputs must start with the first four bytes of the PNG signature, not just
            // carry a .png name.
            Assert.All(runner.Results.Take(2), e => Assert.Equal("\x89PNG", new string(File.ReadAllBytes(e.OutputFiles[0]).Take(4).Select(b => (char)b).ToArray())));
            Assert.Equal(new[] { CoreJobStates.Succeeded, CoreJobStates.Succeeded, CoreJobStates.Failed }, runner.Results.Select(e => e.State).ToArray());

            // After a round trip through serialization, the core states Succeeded and Failed come
            // back as Done and Failed of the aliased JobStates.
            var read = CliJobResultHelper.Deserialize(XElement.Parse(CliJobResultSerializer.Serialize(runner.Results)));
            Assert.Equal(new[] { JobStates.Done, JobStates.Done, JobStates.Failed }, read.Select(e => e.State).ToArray());
            Assert.Equal(inputs[1], read[1].InputFiles.Single());
            Assert.Empty(read[2].OutputFiles);
            Assert.NotNull(read[2].ExceptionMessage);
        }

        [Fact]
        public async Task AFolderInputTakesItsSubfoldersWithRAndTheOutputsKeepThem()
        {
            var folder = TestEnvironment.NewFolder();
            var photos = Directory.CreateDirectory(Path.Combine(folder, "photos", "day1")).Parent.FullName;
            foreach (var path in new[] { Path.Combine(photos, "a.jpg"), Path.Combine(photos, "day1", "b.jpg") })
                using (var bitmap = new Bitmap(4, 4)) bitmap.Save(path, ImageFormat.Jpeg);
            var output = Path.Combine(folder, "out");
            // The input is the folder with a trailing separator, and -r takes in its subfolder
            // day1 as well.
            var arguments = await CliParser.Parse(new[] { "-c", "convert to png", "-i", photos + Path.DirectorySeparatorChar, "-r", "-o", output });

            // The controller's own input gathering, which Run calls behind the licence check.
            var getFileInputs = typeof(CliController).GetMethod("GetFileInputs", BindingFlags.NonPublic | BindingFlags.Instance);
            var inputs = await (Task<FileInput[]>)getFileInputs.Invoke(new CliController(arguments), null);
            // With this template each output sits under the output folder at the input's folder
            // part, which here begins with "photos".
            var runner = await RunAsync("convert to png", output, "<Folder>\\<FileName>.<Extension>", inputs);

            Assert.Equal(new[] { Path.Combine(output, "photos", "a.png"), Path.Combine(output, "photos", "day1", "b.png") },
                runner.Results.SelectMany(e => e.OutputFiles).OrderBy(e => e));
        }

        [Fact]
        public async Task TextSkillMergesTwoFilesIntoOneInTheInputsFolder()
        {
            var folder = TestEnvironment.NewFolder();
            File.WriteAllText(Path.Combine(folder, "one.txt"), "first");
            File.WriteAllText(Path.Combine(folder, "two.txt"), "second");
            // The inputs' folder is a trigger folder: the output there is marked for the agent to skip.
            var config = Path.Combine(TestEnvironment.AppData, "Valbera", "folders.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            File.WriteAllText(config, $"<Folders><Folder Path=\"{folder}\"/></Folders>");

            // The output directory is given as the token, so the output lands in the inputs' own
            // folder as one-merged.txt.
            var runner = await RunAsync("merge text files", "txt", PathTemplateParserConstants.OutputDirectoryToken, "<FileName>-merged.<Extension>",
                Path.Combine(folder, "one.txt"), Path.Combine(folder, "two.txt"));
            // Removed right after the run and before the assertions, so later tests do not see
            // this folder as a trigger folder.
            File.Delete(config);

            var output = Assert.Single(runner.Results.Single().OutputFiles);
            Assert.Equal(Path.Combine(folder, "one-merged.txt"), output);
            Assert.Equal("first" + Environment.NewLine + "second", File.ReadAllText(output));
            // The lock file beside the output is the mark that the agent's trigger folder skips,
            // as AgentTests shows.
            Assert.True(File.Exists(output + ".lock"));
        }

        [Fact]
        public async Task TheAgentsCommandLineIsParsed()
        {
            var folder = TestEnvironment.NewFolder();
            var recipePath = Path.Combine(folder, "my.recipe");
            var recipe = Recipe.FromCommand("convert to png");
            recipe.Name = "To PNG";
            recipe.OutputDirectory = folder;
            File.WriteAllText(recipePath, recipe.SaveAsXml());

            // "-i" is followed by two paths; both are expected to be inputs, with the space in the
            // first one kept.
            var arguments = await CliParser.Parse(new[] { "--loglevel", "Headless", "--recipe", recipePath, "-i", "a b.jpg", "c.jpg" });

            Assert.Equal(CLI.LogLevel.Headless, arguments.LogLevel);
            Assert.Equal(new[] { "a b.jpg", "c.jpg" }, arguments.InputPaths);
            Assert.Equal("To PNG", arguments.Recipe.Name);
            Assert.Equal(folder, arguments.Recipe.OutputDirectory);
            Assert.Equal(CloudPolicy.Disallowed, arguments.CloudPolicy);

            arguments = await CliParser.Parse(new[] { "-c", "convert to jpg", "-cloud", "Allowed", "-p", "Quality:80", "-i", "a.png" });
            Assert.Equal(CloudPolicy.Allowed, arguments.CloudPolicy);
            // A -p value stays a string in the parameters of the recipe's single step.
            Assert.Equal("80", arguments.Recipe.Sequence.Single().Parameters["Quality"]);
            Assert.Equal(OutputFileNameConflictStrategies.UseNextAvailableFilename, arguments.Recipe.OutputFileNameConflictStrategy);
            // An unknown option makes parsing throw instead of being ignored.
            await Assert.ThrowsAsync<ArgumentException>(() => CliParser.Parse(new[] { "--bogus", "-i", "a.png" }));

            // The program itself ends on such a mistake with Failed (in a temp folder of its own, which it clears).
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "valberacli.exe");
            // On Mono this runtime type exists, and the exe is started through the mono command.
            var onMono = Type.GetType("Mono.Runtime") != null;
            var start = new ProcessStartInfo(onMono ? "mono" : exe, (onMono ? $"\"{exe}\" " : "") + "--bogus") { UseShellExecute = false, RedirectStandardError = true };
            start.EnvironmentVariables["TMPDIR"] = folder;
            using (var cli = Process.Start(start))
            {
                // Standard error is read to its end before WaitForExit, so a full redirected pipe
                // cannot hold the process up.
                Assert.Contains("'--bogus'", cli.StandardError.ReadToEnd());
                cli.WaitForExit();
                Assert.Equal(ExitCode.Failed, cli.ExitCode);
            }
        }

        [Fact]
        public void AProgressColumnShortensANameWhoseExtensionIsWiderThanTheColumn()
        {
            var part = typeof(ProgressBarManager.ProgressBar).GetMethod("Part", BindingFlags.NonPublic | BindingFlags.Static);
            // "abcd.verylongextension" in a width of 10: the expected "abcd.ve..." is 7 characters
            // plus three dots, so the cut falls inside the extension.
            var segment = part.Invoke(null, new object[] { "abcd.verylongextension", ConsoleColor.White, 10 });
            // The segment's type cannot be reached from here, so its Text is also read by
            // reflection.
            Assert.Equal("abcd.ve...", segment.GetType().GetProperty("Text").GetValue(segment));
        }
    }
}
