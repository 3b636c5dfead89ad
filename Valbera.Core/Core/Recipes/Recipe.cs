/*
 * Holds a recipe in memory and maps it to and from the Recipe XML. Load reads a file into the
 * properties, SaveAsXml writes them back as a string, and FromCommand builds a one-step recipe
 * without output settings. Parameter values travel as XElements: Load keys a copy of each element
 * under Parameters by its Id attribute, and SaveAsXml copies each value back and stamps the key as
 * its Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Valbera.Core
{
    /// <summary>
    /// A saved run: its commands with their parameter values and the output settings. The file is
    /// &lt;Recipe&gt;&lt;Name/&gt;&lt;Version/&gt;&lt;OutputDirectory/&gt;&lt;OutputPathTemplate/&gt;&lt;OutputFileNameConflictStrategy/&gt;
    /// &lt;Sequence&gt;&lt;Step&gt;&lt;Command/&gt;&lt;Parameters&gt;(one element per parameter, with an Id attribute)&lt;/Parameters&gt;&lt;/Step&gt;&lt;/Sequence&gt;&lt;/Recipe&gt;.
    /// </summary>
    public class Recipe
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public List<RecipeStep> Sequence { get; set; } = new List<RecipeStep>();
        public string OutputDirectory { get; set; }
        public string OutputPathTemplate { get; set; }
        public OutputFileNameConflictStrategies OutputFileNameConflictStrategy { get; set; }

        /// <summary>
        /// A recipe of one step running the command.
        /// </summary>
        public static Recipe FromCommand(string command)
        {
            return new Recipe { Sequence = new List<RecipeStep> { new RecipeStep { Command = command } } };
        }

        public static Recipe Load(string path)
        {
            var root = XDocument.Load(path).Root;
            // A missing Name, Version, OutputDirectory or OutputPathTemplate reads as null through
            // the string casts. A missing strategy element gives the enum default, Warn. The
            // strategy text is matched ignoring case, so "skip" reads as Skip, and unknown text
            // makes Enum.Parse throw. A parameter element without Id, or two with the same Id,
            // makes ToDictionary throw.
            return new Recipe
            {
                Name = (string)root.Element("Name"),
                Version = (string)root.Element("Version"),
                OutputDirectory = (string)root.Element("OutputDirectory"),
                OutputPathTemplate = (string)root.Element("OutputPathTemplate"),
                OutputFileNameConflictStrategy = root.Element("OutputFileNameConflictStrategy") is XElement strategy
                    ? (OutputFileNameConflictStrategies)Enum.Parse(typeof(OutputFileNameConflictStrategies), strategy.Value, true)
                    : default,
                Sequence = root.Elements("Sequence").Elements("Step").Select(step => new RecipeStep
                {
                    Command = (string)step.Element("Command"),
                    Parameters = step.Elements("Parameters").Elements().ToDictionary(e => (string)e.Attribute("Id"), e => (object)new XElement(e)),
                }).ToList(),
            };
        }

        public string SaveAsXml()
        {
            // Element returns null for a null value and XElement skips null content, so unset
            // properties are left out. The strategy is an enum and is always written, as its name.
            var root = new XElement("Recipe",
                Element("Name", Name),
                Element("Version", Version),
                Element("OutputDirectory", OutputDirectory),
                Element("OutputPathTemplate", OutputPathTemplate),
                Element("OutputFileNameConflictStrategy", OutputFileNameConflictStrategy),
                new XElement("Sequence", Sequence.Select(step => new XElement("Step",
                    Element("Command", step.Command),
                    new XElement("Parameters", (step.Parameters ?? new Dictionary<string, object>()).Select(e => ParameterElement(e.Key, e.Value)))))));
            return root.ToString();
        }

        /// <summary>
        /// Passing the value as object lets non-string values such as the enum become element text
        /// through XElement's own conversion.
        /// </summary>
        private static XElement Element(string name, object value) => value != null ? new XElement(name, value) : null;

        private static XElement ParameterElement(string id, object value)
        {
            // The value is copied before Id is set, so the element held in the step's dictionary
            // is not changed by saving.
            var element = new XElement((XElement)value);
            element.SetAttributeValue("Id", id);
            return element;
        }
    }
}
