/*
 * Helpers for opening Explorer on a file, launching the client executable, finding the CLI and
 * client directories, and reading a recipe's name from its XML. Both directory helpers return the
 * app's base directory, except when it ends in JalreTix\bin\Debug\, where they point to the
 * sibling project's bin\Debug folder. The recipe name is the root's Name element, capitalized word
 * by word.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace JalreTix
{
    public static class Utils
    {
        public static void OpenFolderWithFileSelected(string path)
        {
            // Explorer is started only for an existing file; a directory or a missing path does
            // nothing.
            if (File.Exists(path))
            {
                var args = $"/select, \"{path}\"";
                Process.Start("explorer.exe", args);
            }
        }

        public static string Capitalize(string input)
        {
            if (input == null)
            {
                return null;
            }

            var array = input.ToCharArray();
            for (int i = 0, l = array.Length; i < l; i++)
            {
                // Uppercases the first character and any character after a space, '/' or '-', and
                // lowercases the rest. For example, "hello WORLD-foo/bar" becomes "Hello
                // World-Foo/Bar".
                array[i] = i == 0 || array[i - 1] == ' ' || array[i - 1] == '/' || array[i - 1] == '-' ? char.ToUpper(array[i]) : char.ToLower(array[i]);
            }

            return new string(array);
        }

        public static string GetCliDirectory()
        {
            var agentPath = AppDomain.CurrentDomain.BaseDirectory;
            if (agentPath.EndsWith("JalreTix\\bin\\Debug\\", StringComparison.InvariantCultureIgnoreCase))
            {
                // Three ".." steps from ...\JalreTix\bin\Debug\ reach the folder that holds
                // JalreTix, then descend into Valbera.CLI\bin\Debug\.
                agentPath = Path.Combine(agentPath, @"..\..\..", "Valbera.CLI", @"bin\Debug\");
            }
            return agentPath;
        }

        public static string GetClientDirectory()
        {
            var agentPath = AppDomain.CurrentDomain.BaseDirectory;
            if (agentPath.EndsWith("JalreTix\\bin\\Debug\\", StringComparison.InvariantCultureIgnoreCase))
            {
                agentPath = Path.Combine(agentPath, @"..\..\..", "Valbera", @"bin\Debug\");
            }
            return agentPath;
        }

        public static string GetRecipeName(string recipePath)
        {
            try
            {
                var data = XDocument.Load(recipePath);
                // A missing root or Name element yields null, which Capitalize passes through;
                // load or parse errors also end in null.
                return Utils.Capitalize(data.Root?.Element("Name")?.Value);
            }
            catch (Exception)
            {
                // ignored
            }

            return null;
        }

        public static void StartClient()
        {
            Process.Start(Path.Combine(Utils.GetClientDirectory(), "valbera.exe"));
        }

        public static void StartClient(List<string> paths, string recipePath)
        {
            var clientDirectory = Utils.GetClientDirectory();
            // The trailing space separates the flags from the quoted input paths. When paths is
            // null, only the recipe is passed.
            var arguments = $"-run -allowMultipleInstance -recipe=\"{recipePath}\" ";
            if (paths != null)
            {
                arguments += string.Join(" ", paths.Select(e => $"\"{e}\"").ToArray());
            }

            Process.Start(Path.Combine(clientDirectory, "valbera.exe"), arguments);
        }
    }
}
