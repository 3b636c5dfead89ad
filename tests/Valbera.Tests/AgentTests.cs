/*
 * Tests of the agent's side: a watched trigger folder, the folder of message files and the
 * debouncer. Each job is seen only through toasts.log under the test AppData folder. ToastLog
 * reads that file and WaitForToast polls it, so the tests look for Started and Failed lines that
 * carry the recipe's name in title case. Recipes are saved to new folders by SaveRecipe, and every
 * wait has a fixed length or a 60-second limit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalreTix;
using Recipe = Valbera.Core.Recipe;
using Xunit;

namespace Valbera.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so tests that write the shared
    /// AppData files do not overlap.
    /// </summary>
    [Collection(TestEnvironment.SharedFiles)]
    public class AgentTests
    {
        [Fact]
        public void TriggerFolderSkipsAFileMarkedByALockFile()
        {
            var folder = TestEnvironment.NewFolder();
            // The recipe sits in the parent of the watched folder, outside the files the watch
            // sees.
            var recipe = Path.Combine(folder, "..", "skip.recipe");
            File.WriteAllText(recipe, "<Recipe><Name>skip</Name></Recipe>");
            var toasts = new ToasterManager();
            using (new FolderWatch(new Scheduler(toasts), new FolderConfig { Path = folder, Recipe = recipe, RunInAgent = true }))
            {
                var file = Path.Combine(folder, "a.txt");
                // The lock file is written before a.txt, so the mark is already there when the
                // watch first sees the file.
                File.WriteAllText(file + ".lock", "");
                File.WriteAllText(file, "a");
                Thread.Sleep(2500);
                // After the wait the mark is expected to be consumed and no job to have started;
                // an absent log reads as empty, which also passes.
                Assert.False(File.Exists(file + ".lock"));
                Assert.DoesNotContain("Recipe 'Skip'", ToastLog());

                // In a folder moved in, the marked and the hidden file are skipped and the rest still run.
                var moved = TestEnvironment.NewFolder();
                File.WriteAllText(Path.Combine(moved, "b.txt.lock"), "");
                foreach (var name in new[] { "b.txt", ".c.txt", "d.txt" })
                    File.WriteAllText(Path.Combine(moved, name), name);
                // The three files arrive together through one move of their folder; only d.txt has
                // neither a lock file nor a leading dot.
                Directory.Move(moved, Path.Combine(folder, "sub"));
                var log = WaitForToast("Recipe 'Skip' Failed");
                Assert.Contains($"Recipe 'Skip' Started | {Path.Combine(folder, "sub", "d.txt")} [", log);
            }
        }

        [Fact]
        public void MessageFileRunsAJobThroughTheCliAndIsConsumed()
        {
            var input = Path.Combine(TestEnvironment.NewFolder(), "a.jpg");
            File.WriteAllText(input, "a");
            var messages = Path.Combine(TestEnvironment.AppData, "Valbera", "agent-messages");
            Directory.CreateDirectory(messages);
            var message = Path.Combine(messages, "m.xml");
            File.WriteAllText(message, $"<AgentMessage><FileInputPaths><string>{input}</string></FileInputPaths><RecipePath>{SaveRecipe("message job")}</RecipePath></AgentMessage>");
            // An older file still being written is skipped and kept; the newer message still runs.
            var partial = Path.Combine(messages, "partial.xml");
            File.WriteAllText(partial, "<AgentMessage><FileInputPaths>");
            File.SetLastWriteTimeUtc(partial, DateTime.UtcNow.AddHours(-1));

            new MessageProcessor(new Scheduler(new ToasterManager())).Init();

            var log = WaitForToast("Recipe 'Message Job' Failed");
            Assert.Contains($"Recipe 'Message Job' Started | {input}", log);
            // The job is expected to fail with a log that mentions the licence, since it goes
            // through the CLI.
            Assert.Contains("licence", log);
            Assert.False(File.Exists(message));
            Assert.True(File.Exists(partial));
            // The processor keeps watching; a new folder is out of its sight for the other tests.
            Directory.Delete(messages, true);
        }

        [Fact]
        public void TriggerFolderSendsFilesDroppedTogetherAsOneJob()
        {
            var folder = TestEnvironment.NewFolder();
            var toasts = new ToasterManager();
            using (new FolderWatch(new Scheduler(toasts), new FolderConfig { Path = folder, Recipe = SaveRecipe("batch job"), RunInAgent = true }))
            {
                File.WriteAllText(Path.Combine(folder, "a.jpg"), "a");
                File.WriteAllText(Path.Combine(folder, "b.jpg"), "b");
                WaitForToast("Recipe 'Batch Job' Failed");
                // A further pause before the watch is disposed gives any second job time to write
                // its toast.
                Thread.Sleep(1500);
            }
            var log = ToastLog();
            // The first file's Started line counts the other file as "+1 Files".
            Assert.Single(log.Split('\n'), l => l.Contains("Recipe 'Batch Job' Started") && l.Contains("+1 Files"));
            // One job: its start and its end, and no second job for an empty batch.
            Assert.Equal(2, log.Split('\n').Count(l => l.Contains("Recipe 'Batch Job'")));
        }

        [Fact]
        public async Task DebouncerRunsAgainAfterACancel()
        {
            var debouncer = new Debouncer(TimeSpan.FromMilliseconds(10));
            var runs = 0;
            // Cancel comes before the 10 ms delay ends, and awaiting the cancelled task must still
            // finish without throwing.
            var cancelled = debouncer.Debounce(() => runs++);
            debouncer.Cancel();
            await cancelled;
            await debouncer.Debounce(() => runs++);
            debouncer.Cancel();
            debouncer.Dispose();
            // One run shows that the cancelled call never ran and the later one did; a Cancel
            // after it finished changes nothing.
            Assert.Equal(1, runs);
        }

        private static string SaveRecipe(string name)
        {
            var recipe = Recipe.FromCommand("convert to png");
            recipe.Name = name;
            var path = Path.Combine(TestEnvironment.NewFolder(), "r.recipe");
            File.WriteAllText(path, recipe.SaveAsXml());
            return path;
        }

        /// <summary>
        /// Polls every 200 ms for up to 60 seconds and returns the log either way, so a timeout
        /// shows up as a failing assertion on the returned text.
        /// </summary>
        private static string WaitForToast(string text)
        {
            var watch = Stopwatch.StartNew();
            while (!ToastLog().Contains(text) && watch.Elapsed < TimeSpan.FromSeconds(60))
                Thread.Sleep(200);
            return ToastLog();
        }

        internal static string ToastLog()
        {
            var path = Path.Combine(TestEnvironment.AppData, "Valbera", "toasts.log");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }
    }
}
