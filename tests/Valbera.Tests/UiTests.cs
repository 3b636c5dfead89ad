/*
 * Tests the main window view model's rules for adding input files. Missing and already-listed
 * files are skipped. The output folder follows where the added files live: one source folder is
 * used directly, several give a placeholder, and none gives null.
 */
using System.IO;
using System.Linq;
using Valbera.UI.ViewModels;
using Xunit;

namespace Valbera.Tests
{
    /// <summary>
    /// The main window's add-files rules, which its view model keeps without a window.
    /// </summary>
    public class UiTests
    {
        /// <summary>
        /// Writes a real file so the add rules treat it as existing.
        /// </summary>
        private static AddInputFile NewFile(string folder, string name)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, "x");
            return new AddInputFile(path, "txt", null, null);
        }

        [Fact]
        public void AddingFilesSkipsMissingAndListedOnesAndPicksTheOutputFolder()
        {
            var first = TestEnvironment.NewFolder();
            var second = TestEnvironment.NewFolder();
            var a = NewFile(first, "a.txt");
            var viewModel = new UIMainWindowViewModel();

            // Returns true because at least one file was added, even though the missing one was
            // skipped.
            Assert.True(viewModel.TryAddInputFiles(new[] { a, new AddInputFile(Path.Combine(first, "missing.txt"), "txt", null, null) }));
            Assert.False(viewModel.TryAddInputFile(a));
            Assert.Equal(new[] { a.FileName }, viewModel.InputFiles.Select(f => f.ExtendedFileInfo.FullName));
            Assert.Equal(first, viewModel.OutputDirectory);

            viewModel.TryAddInputFiles(new[] { NewFile(first, "b.txt"), NewFile(second, "c.txt") });
            Assert.Equal(3, viewModel.InputFilesCount);
            // Files from two folders switch the output to the "<Directory>" placeholder.
            Assert.Equal("<Directory>", viewModel.OutputDirectory);

            viewModel.InputFiles.Clear();
            // Emptying the list clears the output folder.
            Assert.Null(viewModel.OutputDirectory);
        }
    }
}
