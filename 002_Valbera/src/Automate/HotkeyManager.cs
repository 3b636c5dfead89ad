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
    /// The hotkeys the agent registers: %APPDATA%\Valbera\hotkeys.xml with one
    /// <c>&lt;Hotkey Name Hotkey Recipe RunInAgent/&gt;</c> per hotkey. Configs keeps every entry in
    /// file order, so an index into it is an index into the file.
    /// </summary>
    public class HotkeyManager
    {
        public class HotkeyConfig
        {
            public string Name { get; set; }
            public string Hotkey { get; set; }
            public string Recipe { get; set; }
            public bool RunInAgent { get; set; }
        }

        private static string ConfigPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valbera", "hotkeys.xml");

        public List<HotkeyConfig> Configs { get; private set; } = new List<HotkeyConfig>();

        public void ReadXml()
        {
            Configs = !File.Exists(ConfigPath) ? new List<HotkeyConfig>() : XElement.Load(ConfigPath).Elements("Hotkey").Select(e => new HotkeyConfig
            {
                Name = (string)e.Attribute("Name"),
                Hotkey = (string)e.Attribute("Hotkey"),
                Recipe = (string)e.Attribute("Recipe"),
                RunInAgent = (bool?)e.Attribute("RunInAgent") ?? true
            }).ToList();
        }

        private void WriteXml()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            new XElement("Hotkeys", Configs.Select(e => new XElement("Hotkey",
                new XAttribute("Name", e.Name ?? ""),
                new XAttribute("Hotkey", e.Hotkey ?? ""),
                new XAttribute("Recipe", e.Recipe ?? ""),
                new XAttribute("RunInAgent", e.RunInAgent)))).Save(ConfigPath);
        }

        public void RemoveHotkey(int index)
        {
            Configs.RemoveAt(index);
            WriteXml();
        }

        /// <summary>
        /// Saves the recipe and adds the hotkey. An empty output directory means each output goes
        /// beside its input.
        /// </summary>
        public static void CreateHotkey(string name, string hotkey, string outputDirectory, bool runInAgent, List<IParameter> parameters, UIMainWindowViewModel viewModel)
        {
            var manager = new HotkeyManager();
            manager.ReadXml();
            manager.Configs.Add(new HotkeyConfig
            {
                Name = name,
                Hotkey = hotkey,
                Recipe = RecipeManager.Save(parameters, string.IsNullOrEmpty(outputDirectory) ? PathTemplateParserConstants.OutputDirectoryToken : outputDirectory, viewModel),
                RunInAgent = runInAgent
            });
            manager.WriteXml();
        }
    }
}
