/*
 * Holds free text and how its input box behaves. The five settings are read from config attributes
 * and written back on save, and ParseValue stores the text unchanged.
 */
using System.Xml.Linq;

namespace Valbera.Core.Plugins.Manifests.Parameters.Text
{
    /// <summary>
    /// Free text. Config attributes: IsMultiline, IsPassword, Prefix, Suffix, MaxLength (0 = no limit).
    /// </summary>
    public class TextParameter : AbstractParameter
    {
        public string Value { get; set; }
        public bool IsMultiline { get; set; }
        public bool IsPassword { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public int MaxLength { get; set; }

        protected override object GetValue() => Value;

        protected override void ParseValue(string value) => Value = value;

        protected override void OnLoadConfig(XElement config)
        {
            // The current values go to Read with each attribute name, so the defaults false, null
            // and 0 are what Read is given.
            IsMultiline = Read(config, "IsMultiline", IsMultiline);
            IsPassword = Read(config, "IsPassword", IsPassword);
            Prefix = Read(config, "Prefix", Prefix);
            Suffix = Read(config, "Suffix", Suffix);
            MaxLength = Read(config, "MaxLength", MaxLength);
        }

        protected override void OnSaveConfig(XElement config)
        {
            // The bools are written as "true" or "false", and the ints as digits; a null Prefix or
            // Suffix removes its attribute.
            config.SetAttributeValue("IsMultiline", IsMultiline);
            config.SetAttributeValue("IsPassword", IsPassword);
            config.SetAttributeValue("Prefix", Prefix);
            config.SetAttributeValue("Suffix", Suffix);
            config.SetAttributeValue("MaxLength", MaxLength);
        }
    }
}
