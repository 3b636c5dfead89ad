/*
 * Holds a number with its bounds, step and text decorations. The bounds feed Validate through
 * ValidateRange. All five settings are read from and written to attributes of the config element.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Valbera.Core.Plugins.Manifests.Parameters.Number
{
    /// <summary>
    /// A number. Config attributes: Minimum, Maximum, Increment, Prefix, Suffix.
    /// </summary>
    public class NumberParameter : AbstractParameter
    {
        public double Value { get; set; }
        /// <summary>
        /// With no Minimum or Maximum in the config, the bounds span the whole double range, so the
        /// range check has nothing to reject.
        /// </summary>
        public double Minimum { get; set; } = double.MinValue;
        public double Maximum { get; set; } = double.MaxValue;
        public double Increment { get; set; } = 1;
        public string Prefix { get; set; }
        public string Suffix { get; set; }

        protected override object GetValue() => Value;

        protected override void ParseValue(string value) => Value = ParseDouble(value);

        public override IEnumerable<ParameterValidationInfo> Validate() => ValidateRange(Value, Minimum, Maximum);

        protected override void OnLoadConfig(XElement config)
        {
            Minimum = Read(config, "Minimum", Minimum);
            Maximum = Read(config, "Maximum", Maximum);
            Increment = Read(config, "Increment", Increment);
            Prefix = Read(config, "Prefix", Prefix);
            Suffix = Read(config, "Suffix", Suffix);
        }

        protected override void OnSaveConfig(XElement config)
        {
            // The bounds are always written, even when still at double.MinValue or
            // double.MaxValue; a null Prefix or Suffix removes its attribute.
            config.SetAttributeValue("Minimum", Minimum);
            config.SetAttributeValue("Maximum", Maximum);
            config.SetAttributeValue("Increment", Increment);
            config.SetAttributeValue("Prefix", Prefix);
            config.SetAttributeValue("Suffix", Suffix);
        }
    }
}
