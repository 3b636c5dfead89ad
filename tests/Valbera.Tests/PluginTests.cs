/*
 * Integration tests for plugin loading run against a local skills server process, which a class
 * fixture starts once and shares across the tests. The fixture picks a free loopback port,
 * launches the server and polls it until it answers. While the fixture lives, it also hooks the
 * plugin loader's assembly resolve handler. Each test asks a CloudPluginManager pointed at the
 * server for a blueprint or for search results. It then loads the chosen skill and runs it on a
 * small bitmap written to a fresh folder, checking the output's leading bytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Valbera.API.Exceptions;
using Valbera.Core;
using Valbera.Core.Plugins;
using Valbera.Core.Plugins.Manifests;
using Valbera.Core.Properties;
using Valbera.Integration;
using Valbera.Integration.Preview.Image;
using Xunit;

namespace Valbera.Tests
{
    /// <summary>The stand-in skills service (stubs/ValberaServer), started on a free loopback port for the tests.</summary>
    public sealed class ValberaServerFixture : IDisposable
    {
        private readonly Process _process;

        public ValberaServerFixture()
        {
            // Binding to port 0 lets the OS choose an unused port; the listener is stopped right
            // away so the server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var exe = FindServer(AppDomain.CurrentDomain.BaseDirectory);
            // Only the Mono runtime defines Mono.Runtime, so under Mono the exe is run through
            // "mono" with its quoted path placed before the port argument.
            var onMono = Type.GetType("Mono.Runtime") != null;
            _process = Process.Start(new ProcessStartInfo(onMono ? "mono" : exe, (onMono ? $"\"{exe}\" " : "") + port) { UseShellExecute = false });
            Url = $"http://127.0.0.1:{port}/";
            // Polls the root URL until it answers. The exception filter swallows WebException only
            // while i < 100 and the process is still running, so after about 10 s of 100 ms
            // sleeps, or once the server has exited, the exception escapes the constructor.
            for (var i = 0; ; i++)
            {
                try
                {
                    using (var client = new WebClient()) client.DownloadString(Url);
                    break;
                }
                catch (WebException) when (i < 100 && !_process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
            // Stays hooked for the fixture's lifetime; Dispose unhooks the same handler.
            AppDomain.CurrentDomain.AssemblyResolve += NugetPackagePluginLoader.PluginResolveEventHandler;
        }

        public string Url { get; }

        /// <summary>The server is built into the root bin folder, above the tests' own.</summary>
        private static string FindServer(string directory)
        {
            // Walks from the given folder up through each parent, so the nearest
            // bin/ValberaServer.exe wins; passing the root without a match throws.
            for (var dir = new DirectoryInfo(directory); dir != null; dir = dir.Parent)
            {
                var candidate = Path.Combine(dir.FullName, "bin", "ValberaServer.exe");
                if (File.Exists(candidate)) return candidate;
            }
            throw new FileNotFoundException("ValberaServer.exe");
        }

        public void Dispose()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= NugetPackagePluginLoader.PluginResolveEventHandler;
            // Kill is followed by a bounded 5 s wait, so the port and process handle are released
            // before the next run.
            _process.Kill();
            _process.WaitForExit(5000);
            _process.Dispose();
        }
    }

    /// <summary>
    /// Joins the shared-files collection, so xUnit never runs these tests in parallel with others
    /// that touch the same folders.
    /// </summary>
    [Collection(TestEnvironment.SharedFiles)]
    public class PluginTests : IClassFixture<ValberaServerFixture>
    {
        /// <summary>A 2×2 bitmap.</summary>
        private static readonly byte[] Bmp = Convert.FromBase64String("Qk1GAAAAAAAAADYAAAAoAAAAAgAAAAIAAAABABgAAAAAAAAAAADEDgAAxA4AAAAAAAAAAAAAAAAAAAAAAAAAAP8AAAAAAA==");

        private readonly ValberaServerFixture _server;
        private readonly CloudPluginManager _manager;

        public PluginTests(ValberaServerFixture server)
        {
            _server = server;
            // The error callback rethrows every reported exception, so a manager failure fails the
            // test instead of being logged.
            _manager = new CloudPluginManager((s, ex) => throw ex, server.Url + "blueprint");
        }

        [Fact]
        public async Task BlueprintNamesTheImageSkillWhichLoadsConvertsAndValidatesItsParameters()
        {
            var blueprint = await _manager.GetBlueprintAsync(Recipe.FromCommand("convert to png"), new[] { "bmp", "jpg" }, "en", false, true);
            var alternative = blueprint.Alternatives.First();
            Assert.Equal("Valbera.Skills.Image", alternative.FullId);
            // The target type comes from parsing the command text "convert to png" into the
            // match's options.
            Assert.Equal("png", alternative.CommandMatch.Options["TargetType"]);
            Assert.True(blueprint.CanHandleFileType("jpg"));
            Assert.False(blueprint.CanHandleFileType("txt"));

            var manifest = blueprint.GetSkill(alternative.FullId);
            var skill = await manifest.GetSkillAsync();
            Assert.IsAssignableFrom<Integration.Preview.SkillWithImagePreview<ImagePreviewData>>(skill);

            var model = new ParameterModel(new Dictionary<string, object>(alternative.CommandMatch.Options));
            // Order matters: PrepareDefaults fills the model, then Reset reads it into each
            // parameter and WriteValues writes it back. Quality ends at 90.0 even though the
            // command named no quality.
            await skill.PrepareDefaults(model);
            manifest.Parameters.ForEach(e => e.Reset(model));
            manifest.Parameters.ForEach(e => e.WriteValues(model));
            Assert.Empty(manifest.Parameters.SelectMany(e => e.Validate()));
            Assert.Equal(90.0, model["Quality"]);

            var folder = TestEnvironment.NewFolder();
            var input = Path.Combine(folder, "photo.bmp");
            File.WriteAllBytes(input, Bmp);
            // The output callback maps an extension to a path in the same folder, e.g. "png" to
            // photo.png.
            var outputs = await skill.ProcessAsync(new[] { new FileInput(input, "bmp", null) }, model, ext => Path.Combine(folder, "photo." + ext), null, CancellationToken.None);
            Assert.Equal("\x89PNG", Header(outputs.Single(), 4));

            // An empty Quality string must make validation report the JPEG quality error.
            manifest.Parameters.ForEach(e => e.Reset(new ParameterModel(new Dictionary<string, object> { ["Quality"] = "" })));
            Assert.Contains(manifest.Parameters.SelectMany(e => e.Validate()), e => e.ErrorText.Contains("JPEG quality"));
        }

        [Fact]
        public async Task TextSearchReturnsTheMatchingCommandsForTheFileTypes()
        {
            // The search engine takes its server address from the shared settings, not from the
            // manager's blueprint URL.
            Settings.Default.ServerUrl = _server.Url;
            var results = (await _manager.SearchEngine.GetSearchResults("merge", new[] { "txt" }, new CancellationTokenSource())).ToList();
            Assert.Equal(new[] { "merge text files" }, results.Select(e => e.DisplayString));
            // The same query for jpg returns nothing, so results are filtered by the given file
            // types.
            Assert.Empty(await _manager.SearchEngine.GetSearchResults("merge", new[] { "jpg" }, new CancellationTokenSource()));
        }

        [Fact]
        public async Task TwoStepRecipeRunsAsOneSequenceSkill()
        {
            var recipe = Recipe.FromCommand("convert to png");
            // A second step makes the recipe resolve to a single sequence alternative, not one per
            // command.
            recipe.Sequence.Add(new RecipeStep { Command = "convert to gif" });
            var blueprint = await _manager.GetBlueprintAsync(recipe, new[] { "bmp" }, "en", false, true);
            var manifest = Assert.IsType<SequenceSkillManifest>(blueprint.GetSkill(blueprint.Alternatives.Single().FullId));
            var skill = await manifest.GetSkillAsync();

            var folder = TestEnvironment.NewFolder();
            var input = Path.Combine(folder, "a.bmp");
            File.WriteAllBytes(input, Bmp);
            var outputs = await skill.ProcessAsync(new[] { new FileInput(input, "bmp", null) }, new ParameterModel(null), ext => Path.Combine(folder, "out." + ext), null, CancellationToken.None);
            // Only the last step's output is returned, named with its extension (gif).
            Assert.Equal(Path.Combine(folder, "out.gif"), outputs.Single());
            Assert.Equal("GIF8", Header(outputs.Single(), 4));
        }

        /// <summary>
        /// Reads the whole file and maps each of the first length bytes straight to a char, so 0x89
        /// compares equal to '\x89'; a shorter file yields fewer chars.
        /// </summary>
        private static string Header(string path, int length) => new string(File.ReadAllBytes(path).Take(length).Select(e => (char)e).ToArray());

        [Fact]
        public async Task CloudSkillIsRefusedAsAnInvalidActivation()
        {
            var blueprint = await _manager.GetBlueprintAsync(Recipe.FromCommand("extract text"), new[] { "png" }, "en", false, true);
            var manifest = blueprint.GetSkill(blueprint.Alternatives.Single().FullId);
            Assert.True(manifest.GetIsCloudSkill());
            var input = Path.Combine(TestEnvironment.NewFolder(), "a.png");
            // A one-byte file is enough here; only its path is handed to the skill.
            File.WriteAllBytes(input, new byte[] { 1 });
            var skill = await manifest.GetSkillAsync();
            await Assert.ThrowsAsync<InvalidActivationException>(() =>
                skill.ProcessAsync(new[] { new FileInput(input, "png", null) }, new ParameterModel(null), ext => ext, null, CancellationToken.None));
        }
    }
}
