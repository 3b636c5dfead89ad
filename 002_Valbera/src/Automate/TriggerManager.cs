using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Valbera.Core.Plugins.Manifests.Parameters;
using Valbera.Core.PathTemplates;
using Valbera.UI.ViewModels;

namespace Valbera
{
    /// <summary>
    /// The trigger folders the agent watches: %APPDATA%\Valbera\folders.xml with one
    /// <c>&lt;Folder Name Path Recipe RunInAgent/&gt;</c> per folder. Configs keeps every entry in
    /// file order, so an index into it is an index into the file.
    /// </summary>
    public class TriggerManager
    {
        public class TriggerConfig
        {
            public string Name { get; set; }
            public string Path { get; set; }
            public string Recipe { get; set; }
            public bool RunInAgent { get; set; }
        }

        private static string ConfigPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valbera", "folders.xml");

        public List<TriggerConfig> Configs { get; private set; } = new List<TriggerConfig>();

        public void ReadXml()
        {
            Configs = !File.Exists(ConfigPath) ? new List<TriggerConfig>() : XElement.Load(ConfigPath).Elements("Folder").Select(e => new TriggerConfig
            {
                Name = (string)e.Attribute("Name"),
                Path = (string)e.Attribute("Path"),
                Recipe = (string)e.Attribute("Recipe"),
                RunInAgent = (bool?)e.Attribute("RunInAgent") ?? true
            }).ToList();
        }

        private void WriteXml()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            new XElement("Folders", Configs.Select(e => new XElement("Folder",
                new XAttribute("Name", e.Name ?? ""),
                new XAttribute("Path", e.Path ?? ""),
                new XAttribute("Recipe", e.Recipe ?? ""),
                new XAttribute("RunInAgent", e.RunInAgent)))).Save(ConfigPath);
        }

        /// <summary>
        /// Stops the agent watching the folder; the folder itself is kept.
        /// </summary>
        public void RemoveTrigger(int index)
        {
            Configs.RemoveAt(index);
            WriteXml();
        }

        /// <summary>
        /// Creates the folder <paramref name="parentFolder"/>\<paramref name="name"/>, saves the
        /// recipe and adds the trigger. An empty output directory means each output goes beside its
        /// input.
        /// </summary>
        public static void CreateTrigger(string name, string parentFolder, string outputDirectory, bool runInAgent, List<IParameter> parameters, UIMainWindowViewModel viewModel)
        {
            var folder = Path.Combine(parentFolder, name);
            Directory.CreateDirectory(folder);
            var manager = new TriggerManager();
            manager.ReadXml();
            manager.Configs.Add(new TriggerConfig
            {
                Name = name,
                Path = folder,
                Recipe = RecipeManager.Save(parameters, string.IsNullOrEmpty(outputDirectory) ? PathTemplateParserConstants.OutputDirectoryToken : outputDirectory, viewModel),
                RunInAgent = runInAgent
            });
            manager.WriteXml();
        }
    }
}
