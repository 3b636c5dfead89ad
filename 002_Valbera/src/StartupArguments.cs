using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Valbera.Core;

namespace Valbera
{
    /// <summary>
    /// Reads the command line the program is started with, e.g. by the agent:
    /// <c>-run -allowMultipleInstance -recipe="C:\r.recipe" "C:\a.png" "C:\b.png|tag"</c>.
    /// A <c>-Name</c> sets the boolean property of that name, <c>-Name=value</c> any other; the
    /// rest are files.
    /// </summary>
    public static class StartupArguments
    {
        public static RuntimeParameters Parse(string[] args)
        {
            var runtimeParameters = new RuntimeParameters();
            foreach (var arg in args)
            {
                if (!arg.StartsWith("-"))
                {
                    runtimeParameters.Files.Add(arg);
                    continue;
                }
                var equalsIx = arg.IndexOf('=');
                var property = typeof(RuntimeParameters).GetProperty(equalsIx < 0 ? arg.Substring(1) : arg.Substring(1, equalsIx - 1), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property?.GetSetMethod() == null)
                    continue;
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                property.SetValue(runtimeParameters, equalsIx < 0 ? true : Convert.ChangeType(arg.Substring(equalsIx + 1), type, CultureInfo.InvariantCulture));
            }

            if (!string.IsNullOrEmpty(runtimeParameters.Recipe))
            {
                var recipe = Recipe.Load(runtimeParameters.Recipe);
                runtimeParameters.OutputPathTemplate = recipe.OutputPathTemplate;
                runtimeParameters.OutputDirectory = recipe.OutputDirectory;
                runtimeParameters.OutputFileNameConflictStrategy = recipe.OutputFileNameConflictStrategy;
                runtimeParameters.Parameters = recipe.Sequence.FirstOrDefault()?.Parameters;
                runtimeParameters.Command ??= recipe.Sequence.FirstOrDefault()?.Command;
            }
            return runtimeParameters;
        }

        /// <summary>
        /// Hands the files and the recipe to the agent as a file in its agent-messages folder. The
        /// file is written beside the folder and moved in, so the agent never reads it half-written.
        /// </summary>
        public static string SendToAgent(RuntimeParameters runtimeParameters)
        {
            var valberaPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valbera");
            var name = Guid.NewGuid() + ".xml";
            Directory.CreateDirectory(Path.Combine(valberaPath, "agent-messages"));
            new XElement("AgentMessage",
                new XElement("FileInputPaths", runtimeParameters.Files.Select(e => new XElement("string", e))),
                new XElement("RecipePath", Path.GetFullPath(runtimeParameters.Recipe))).Save(Path.Combine(valberaPath, name));
            File.Move(Path.Combine(valberaPath, name), Path.Combine(valberaPath, "agent-messages", name));
            return Path.Combine(valberaPath, "agent-messages", name);
        }
    }
}
