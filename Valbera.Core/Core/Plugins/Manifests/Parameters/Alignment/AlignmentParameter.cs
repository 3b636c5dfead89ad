/*
 * Holds one alignment as six values. ParseValue fills the properties from the semicolon string,
 * and FormatValue joins them back. GetValue hands skills that same string, so the model holds text
 * rather than a typed object.
 */
using System.Xml.Linq;
using Valbera.Core.Plugins.Manifests.Enums;

namespace Valbera.Core.Plugins.Manifests.Parameters.Alignment
{
    /// <summary>
    /// An alignment with margins. Value: "Horizontal;Vertical;MarginTop;MarginBottom;MarginLeft;MarginRight", e.g.
    /// "Center;Bottom;0;10;0;0". Config attribute: ShowMarginEditors.
    /// </summary>
    public class AlignmentParameter : AbstractParameter
    {
        public HorizontalAlignments HorizontalAlignmentValue { get; set; }
        public VerticalAlignments VerticalAlignmentValue { get; set; }
        public double MarginTop { get; set; }
        public double MarginBottom { get; set; }
        public double MarginLeft { get; set; }
        public double MarginRight { get; set; }
        public bool ShowMarginEditors { get; set; }

        protected override object GetValue() => FormatValue();

        protected override void ParseValue(string value)
        {
            // SplitValue pads missing parts with "". For example, "Center" gives parts
            // Center,"","","","","", which becomes Center, Top (the enum's first member) and all
            // margins 0.
            var parts = SplitValue(value, 6);
            // Names are matched ignoring case. An unknown name throws ArgumentException, which
            // SetValue turns into a FormatException.
            HorizontalAlignmentValue = parts[0] == "" ? default : (HorizontalAlignments)System.Enum.Parse(typeof(HorizontalAlignments), parts[0], true);
            VerticalAlignmentValue = parts[1] == "" ? default : (VerticalAlignments)System.Enum.Parse(typeof(VerticalAlignments), parts[1], true);
            MarginTop = ParseDouble(parts[2]);
            MarginBottom = ParseDouble(parts[3]);
            MarginLeft = ParseDouble(parts[4]);
            MarginRight = ParseDouble(parts[5]);
        }

        /// <summary>
        /// Writes enum names as declared and margins in invariant culture. For example,
        /// "left;bottom;0;10.5" comes back as "Left;Bottom;0;10.5;0;0".
        /// </summary>
        protected override string FormatValue() => string.Join(";", HorizontalAlignmentValue, VerticalAlignmentValue,
            MarginTop.ToString(Invariant), MarginBottom.ToString(Invariant), MarginLeft.ToString(Invariant), MarginRight.ToString(Invariant));

        protected override void OnLoadConfig(XElement config)
        {
            // Keeps the current value when the attribute is absent, so a later partial config
            // leaves it unchanged.
            ShowMarginEditors = Read(config, "ShowMarginEditors", ShowMarginEditors);
        }

        protected override void OnSaveConfig(XElement config)
        {
            config.SetAttributeValue("ShowMarginEditors", ShowMarginEditors);
        }
    }
}
