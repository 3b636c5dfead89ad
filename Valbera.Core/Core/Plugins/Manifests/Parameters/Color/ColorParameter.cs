/*
 * Holds a colour string and a ToolTip. ParseValue stores the text unchanged, and the two config
 * hooks copy the ToolTip to and from the config element's attribute of the same name.
 */
using System.Xml.Linq;

namespace Valbera.Core.Plugins.Manifests.Parameters.Color
{
    /// <summary>
    /// A colour as "#RRGGBB" or "#AARRGGBB". Config attribute: ToolTip.
    /// </summary>
    public class ColorParameter : AbstractParameter
    {
        public string Value { get; set; }
        public string ToolTip { get; set; }

        protected override object GetValue() => Value;

        protected override void ParseValue(string value) => Value = value;

        protected override void OnLoadConfig(XElement config)
        {
            ToolTip = Read(config, "ToolTip", ToolTip);
        }

        protected override void OnSaveConfig(XElement config)
        {
            // SetAttributeValue with a null value removes the attribute, so a missing ToolTip
            // leaves no empty attribute behind.
            config.SetAttributeValue("ToolTip", ToolTip);
        }
    }
}
