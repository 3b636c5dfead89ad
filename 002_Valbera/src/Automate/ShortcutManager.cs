/*
 * Saves the recipe first and then writes a .lnk on the desktop through the WScript.Shell COM
 * object; the shortcut starts the running executable with that recipe path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Valbera.Core.Plugins.Manifests.Parameters;
using Valbera.UI.ViewModels;

namespace Valbera.Plugins.Manifests.Triggers
{
    /// <summary>
    /// Desktop shortcuts that start the program with a saved recipe; files dropped on one are
    /// passed on as arguments.
    /// </summary>
    public static class ShortcutManager
    {
        public static string CreateShortcut(string name, string outputDirectory, bool runInAgent, List<IParameter> parameters, UIMainWindowViewModel viewModel)
        {
            var recipePath = RecipeManager.Save(parameters, outputDirectory, viewModel);
            var exePath = Process.GetCurrentProcess().MainModule.FileName;
            // Characters invalid in file names are dropped, so "a/b:c" becomes "abc.lnk".
            var shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), string.Concat(name.Split(Path.GetInvalidFileNameChars())) + ".lnk");
            // Bound late through dynamic, so shortcut member names are only checked at run time.
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            var shortcut = shell.CreateShortcut(shortcutPath);
            shortcut.TargetPath = exePath;
            // The switches use the -Name and -Name=value forms that StartupArguments.Parse reads;
            // -runInAgent is added only when runInAgent is true.
            shortcut.Arguments = $"-run -allowMultipleInstance -recipe=\"{recipePath}\"" + (runInAgent ? " -runInAgent" : "");
            shortcut.WorkingDirectory = Path.GetDirectoryName(exePath);
            shortcut.IconLocation = exePath;
            shortcut.Save();
            return shortcutPath;
        }
    }
}
