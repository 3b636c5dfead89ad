using System;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using JalreTix;
using Xunit;

namespace Valbera.Tests
{
    public class AgentTests
    {
        [Fact]
        public void ResultsDocumentIsRead()
        {
            var xml = XElement.Parse("<Jobs><Job Order=\"0\" State=\"Done\"><InputFiles><File>a.jpg</File></InputFiles><OutputFiles><File>a.png</File></OutputFiles></Job></Jobs>");
            var results = CliJobResultHelper.Deserialize(xml);
            Assert.Equal(JobStates.Done, results[0].State);
            Assert.Equal("a.png", results[0].OutputFiles[0]);
        }

        [Fact]
        public void TriggerFolderSkipsAFileMarkedByALockFile()
        {
            var folder = TestEnvironment.NewFolder();
            var recipe = Path.Combine(folder, "..", "skip.recipe");
            File.WriteAllText(recipe, "<Recipe><Name>skip</Name></Recipe>");
            var toasts = new ToasterManager();
            using (new FolderWatch(new Scheduler(toasts), new FolderConfig { Path = folder, Recipe = recipe, RunInAgent = true }))
            {
                var file = Path.Combine(folder, "a.txt");
                File.WriteAllText(file + ".lock", "");
                File.WriteAllText(file, "a");
                Thread.Sleep(2500);
                Assert.False(File.Exists(file + ".lock"));
            }
            Assert.DoesNotContain("Recipe 'Skip'", ToastLog());
        }

        internal static string ToastLog()
        {
            var path = Path.Combine(TestEnvironment.AppData, "Valbera", "toasts.log");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }
    }
}
