/*
 * Holds a number chosen on a slider, with its range and step. Validate checks the value against
 * Minimum and Maximum. The four settings are copied to and from attributes of the config element.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Valbera.Core.Plugins.Manifests.Parameters.Slider
{
    /// <summary>
    /// A number picked on a slider. Config attributes: Minimum, Maximum, Step, ToolTipFormat.
    /// </summary>
    public class SliderParameter : AbstractParameter
    {
        public double Value { get; set; }
        public double Minimum { get; set; }
        /// <summary>
        /// Without config the slider spans 0 to 100 in steps of 1; the config can replace each
        /// bound.
        /// </summary>
        public double Maximum { get; set; } = 100;
        public double Step { get; set; } = 1;
        public string ToolTipFormat { get; set; }

        protected override object GetValue() => Value;

        protected override void ParseValue(string value) => Value = ParseDouble(value);

        public override IEnumerable<ParameterValidationInfo> Validate() => ValidateRange(Value, Minimum, Maximum);

        protected override void OnLoadConfig(XElement config)
        {
            Minimum = Read(config, "Minimum", Minimum);
            Maximum = Read(config, "Maximum", Maximum);
            Step = Read(config, "Step", Step);
            ToolTipFormat = Read(config, "ToolTipFormat", ToolTipFormat);
        }

        protected override void OnSaveConfig(XElement config)
        {
            // Each numeric setting is always written; a null ToolTipFormat removes its attribute.
            config.SetAttributeValue("Minimum", Minimum);
            config.SetAttributeValue("Maximum", Maximum);
            config.SetAttributeValue("Step", Step);
            config.SetAttributeValue("ToolTipFormat", ToolTipFormat);
        }
    }
}
