/*
 * Tests of what the main program writes for its other parts, run without a window.
 * RecipeManager.Save turns a view model that holds a command and a template, plus parameters and
 * an output folder, into a recipe file. Start arguments, hotkeys, trigger folders and CLI aliases
 * are built on such recipes and read back with the readers that the agent and the CLI side use.
 * Their files go to the Valbera folder under the user's application data, which is why the class
 * shares the collection of the other file-writing tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using JalreTix;
using Valbera.Core;
using Valbera.Integration;
using Valbera.Core.Plugins.Manifests.Parameters;
using Valbera.Core.Plugins.Manifests.Parameters.Text;
using Valbera.UI.ViewModels;
using Xunit;

namespace Valbera.Tests
{
    /// <summary>
    /// The main program's logic that needs no window: its start arguments and what its Automate menu
    /// writes for the agent (read back with the agent's own readers) and the command line.
    /// </summary>
    [Collection(TestEnvironment.SharedFiles)]
    public class GuiTests : IClassFixture<ValberaServerFixture>
    {
        private readonly ValberaServerFixture _server;

        public GuiTests(ValberaServerFixture server)
        {
            _server = server;
        }

        private static string ValberaData => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valbera");

        /// <summary>
        /// Sets the command and template of every saved recipe; all other view model values stay at
        /// their defaults.
        /// </summary>
        private static UIMainWindowViewModel NewViewModel() => new UIMainWindowViewModel { LastCommandText = "convert to png", OutputPathTemplate = "<FileName>.<Extension>" };

        private static List<IParameter> Parameters(string title) => new List<IParameter> { new TextParameter { Id = "Title", Value = title } };

        [Fact]
        public void AgentCommandLineStartsWithTheSavedRecipe()
        {
            var output = TestEnvironment.NewFolder();
            var recipe = RecipeManager.Save(Parameters("hello"), output, NewViewModel());

            // Flags, then the recipe as -recipe=path, then file paths; the test expects the
            // "|batch" suffix to stay part of its path.
            var parameters = StartupArguments.Parse(new[] { "-run", "-allowMultipleInstance", $"-recipe={recipe}", "/in/a b.png", "/in/c.png|batch" });

            Assert.True(parameters.Run);
            Assert.True(parameters.AllowMultipleInstance);
            Assert.False(parameters.RunInAgent);
            Assert.Equal(new[] { "/in/a b.png", "/in/c.png|batch" }, parameters.Files);
            Assert.Equal("convert to png", parameters.Command);
            // The command, output folder, template and conflict strategy come from the saved
            // recipe, not from the command line.
            Assert.Equal(output, parameters.OutputDirectory);
            Assert.Equal("<FileName>.<Extension>", parameters.OutputPathTemplate);
            Assert.Equal(OutputFileNameConflictStrategies.UseNextAvailableFilename, parameters.OutputFileNameConflictStrategy);
            // Applied as UIMainWindowController.SetSelectedSkillAsync applies them.
            var restored = new TextParameter { Id = "Title" };
            // The stored parameter values are wrapped in one Parameters element for LoadConfig.
            restored.LoadConfig(new XElement("Parameters", parameters.Parameters.Values));
            Assert.Equal("hello", restored.Value);
            // The recipe's name comes from the command in title case, not from the Title
            // parameter.
            Assert.Equal("Convert To Png", JalreTix.Utils.GetRecipeName(recipe));
        }

        [Fact]
        public async Task PastedAndDownloadedFilesSitInTheTempFolderAndLeaveTheDefaultOutputFolderToTheDesktop()
        {
            var pasted = IntegrationUtils.GetNamedTempFilePath("Clipboard", "png");
            File.WriteAllText(pasted, "png");
            // The first path is written before the second one is asked for, and the test expects a
            // different path.
            var pastedNext = IntegrationUtils.GetNamedTempFilePath("Clipboard", "png");
            // Downloads latest.xml from the test server; the saved file's name is expected to
            // begin with "latest".
            var download = (await UrlInputHandler.Handle(_server.Url + "latest.xml", null, CancellationToken.None)).Single();

            var files = new[] { pasted, pastedNext, download.FilePath };
            Assert.NotEqual(pasted, pastedNext);
            Assert.StartsWith("latest", Path.GetFileName(download.FilePath));
            // The temp directory path ends with a separator, so one is added to each file's
            // directory before comparing.
            Assert.All(files, e => Assert.Equal(IntegrationUtils.GetTempDirectoryPath(), Path.GetDirectoryName(e) + Path.DirectorySeparatorChar));
            var viewModel = NewViewModel();
            foreach (var file in files)
                viewModel.InputFiles.Add(new UIFileItemViewModel(file, "png", null, null));
            // With only temp files as inputs, the output folder is expected to be the desktop.
            Assert.Equal(IntegrationUtils.GetDesktopDirectoryPath(), viewModel.OutputDirectory);
            File.Delete(pasted);
            File.Delete(download.FilePath);
        }

        [Fact]
        public void RunInAgentStartHandsTheFilesToTheAgent()
        {
            var recipe = RecipeManager.Save(Parameters("agent"), TestEnvironment.NewFolder(), NewViewModel());
            var parameters = StartupArguments.Parse(new[] { "-runInAgent", $"-recipe={recipe}", "/in/a b.png", "/in/c.png" });

            var messagePath = StartupArguments.SendToAgent(parameters);

            Assert.Equal(Path.Combine(ValberaData, "agent-messages"), Path.GetDirectoryName(messagePath));
            using (var stream = File.OpenRead(messagePath))
            {
                // Reading the file with XmlSerializer as an AgentMessage gives back the recipe
                // path and the files in their order.
                var message = (AgentMessage)new XmlSerializer(typeof(AgentMessage)).Deserialize(stream);
                Assert.Equal(recipe, message.RecipePath);
                Assert.Equal(new[] { "/in/a b.png", "/in/c.png" }, message.FileInputPaths);
            }
            File.Delete(messagePath);
        }

        [Fact]
        public void HotkeysAreWrittenAsTheAgentReadsThemAndRemovedByTheShownIndex()
        {
            var path = Path.Combine(ValberaData, "hotkeys.xml");
            HotkeyManager.CreateHotkey("First", "CTRL + F5", "", true, Parameters("1"), NewViewModel());
            HotkeyManager.CreateHotkey("Second", "CTRL + SHIFT + F6", "", false, Parameters("2"), NewViewModel());
            var shown = new HotkeyManager();
            shown.ReadXml();
            // The agent skips a hotkey whose recipe is gone; the Manage window still lists it.
            File.Delete(shown.Configs[0].Recipe);

            var read = HotkeyConfig.ReadXml(path).Single();
            Assert.Equal("Second", read.Name);
            Assert.Equal("CTRL + SHIFT + F6", read.Hotkey);
            Assert.False(read.RunInAgent);
            // The stored output directory is expected to be the literal "<Directory>".
            Assert.Equal("<Directory>", Recipe.Load(read.Recipe).OutputDirectory);

            // Index 0 of the shown list is still First, whose recipe is gone; removing it leaves
            // Second in the file, and index 0 then removes Second.
            shown.RemoveHotkey(0);
            Assert.Equal("Second", HotkeyConfig.ReadXml(path).Single().Name);
            shown.RemoveHotkey(0);
            Assert.Empty(HotkeyConfig.ReadXml(path));
        }

        [Fact]
        public void TriggerFolderIsCreatedForTheAgentAndRemoved()
        {
            var path = Path.Combine(ValberaData, "folders.xml");
            var parent = TestEnvironment.NewFolder();
            var output = TestEnvironment.NewFolder();

            TriggerManager.CreateTrigger("to png", parent, output, true, Parameters("t"), NewViewModel());

            var read = FolderConfig.ReadXml(path).Single();
            // The trigger's path is the given parent joined with its name, "to png".
            Assert.Equal(Path.Combine(parent, "to png"), read.Path);
            Assert.True(read.RunInAgent);
            Assert.Equal(output, Recipe.Load(read.Recipe).OutputDirectory);
            var shown = new TriggerManager();
            shown.ReadXml();
            // Removal goes by index in the list that ReadXml read back.
            shown.RemoveTrigger(0);
            Assert.Empty(FolderConfig.ReadXml(path));
        }

        [Fact]
        public void AliasRunsTheCliWithTheRecipeAndIsRemoved()
        {
            var recipe = RecipeManager.Save(Parameters("alias"), TestEnvironment.NewFolder(), NewViewModel());
            // Precondition: no alias of this name is left over from before.
            Assert.False(CliAliasManager.AliasExists("topng"));

            CliAliasManager.AddAlias(new CliAliasManager.CreateAliasParams { Alias = "topng", RecipePath = recipe });

            Assert.True(CliAliasManager.AliasExists("topng"));
            Assert.Contains("topng", CliAliasManager.GetAliases());
            // The alias is a .cmd file that runs valberacli.exe with the recipe and passes on
            // every further argument through %*.
            Assert.Contains($"valberacli.exe\" --recipe \"{recipe}\" %*", File.ReadAllText(Path.Combine(ValberaData, "aliases", "topng.cmd")));
            CliAliasManager.RemoveAlias("topng");
            Assert.DoesNotContain("topng", CliAliasManager.GetAliases());
        }
    }
}
