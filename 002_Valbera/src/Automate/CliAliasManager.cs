/*
 * Every alias is a .cmd file in one per-user folder under roaming application data, so the
 * folder's files are the list of aliases. AddAlias writes a one-line batch file that calls
 * valberacli.exe from the program's own directory with the recipe, then puts the folder on the
 * user PATH once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Valbera
{
    /// <summary>
    /// Command-line aliases: %APPDATA%\Valbera\aliases\&lt;alias&gt;.cmd runs
    /// <c>valberacli --recipe &lt;recipe&gt;</c> with the arguments given to the alias. The folder
    /// is added to the user's PATH.
    /// </summary>
    public static class CliAliasManager
    {
        /// <summary>
        /// Alias becomes the .cmd file name, so it has to be a valid file name.
        /// </summary>
        public class CreateAliasParams
        {
            public string Alias { get; set; }
            public string RecipePath { get; set; }
        }

        private static string AliasesPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valbera", "aliases");

        private static string GetAliasPath(string alias) => Path.Combine(AliasesPath, alias + ".cmd");

        public static bool AliasExists(string alias) => File.Exists(GetAliasPath(alias));

        public static void AddAlias(CreateAliasParams parameters)
        {
            Directory.CreateDirectory(AliasesPath);
            var cliPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "valberacli.exe");
            // The leading @ stops cmd echoing the command and %* forwards every argument given to
            // the alias; an existing alias of the same name is replaced.
            File.WriteAllText(GetAliasPath(parameters.Alias), $"@\"{cliPath}\" --recipe \"{parameters.RecipePath}\" %*\r\n");
            var userPath = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.User) ?? "";
            // Each ;-separated entry is compared exactly and case-sensitively with the folder.
            if (!userPath.Split(';').Contains(AliasesPath))
            {
                // Trailing semicolons are trimmed before one is added, so "C:\a;" gives
                // "C:\a;<folder>"; an empty PATH becomes just the folder.
                Environment.SetEnvironmentVariable("PATH", (userPath.Length > 0 ? userPath.TrimEnd(';') + ";" : "") + AliasesPath, EnvironmentVariableTarget.User);
            }
        }

        public static void RemoveAlias(string alias) => File.Delete(GetAliasPath(alias));

        public static List<string> GetAliases()
        {
            // Names come without ".cmd" and are ordered case-insensitively; the list is empty when
            // the folder was never created.
            return Directory.Exists(AliasesPath)
                ? Directory.GetFiles(AliasesPath, "*.cmd").Select(Path.GetFileNameWithoutExtension).OrderBy(e => e, StringComparer.OrdinalIgnoreCase).ToList()
                : new List<string>();
        }
    }
}
