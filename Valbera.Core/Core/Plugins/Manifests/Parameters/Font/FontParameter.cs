/*
 * Keeps a font as five strings and a size, and converts between the ';'-separated value and
 * System.Drawing.Font. ParseValue splits the value into six fields and FormatValue joins them
 * back. The size is written in invariant culture, so 10.5 is stored as "10.5" whatever the locale.
 * GetFont and SetFont bridge to System.Drawing and touch only family, size, weight and style; the
 * two colour strings pass through both untouched.
 */
using System.Globalization;

namespace Valbera.Core.Plugins.Manifests.Parameters.Font
{
    /// <summary>
    /// A font with its colours. Value: "FontFamily;FontSize;FontWeight;FontStyle;Foreground;Background", e.g.
    /// "Arial;12;Bold;Normal;#000000;#FFFFFF" (weights and styles as WPF names them, colours as #RRGGBB or #AARRGGBB).
    /// </summary>
    public class FontParameter : AbstractParameter
    {
        public string FontFamily { get; set; }
        public double FontSize { get; set; }
        public string FontWeight { get; set; }
        public string FontStyle { get; set; }
        public string Foreground { get; set; }
        public string Background { get; set; }

        public System.Drawing.Font GetFont()
        {
            // Only the exact names "Bold" and "Italic" set flags; any other weight or style, such
            // as "SemiBold", maps to Regular.
            var style = (FontWeight == "Bold" ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular)
                | (FontStyle == "Italic" ? System.Drawing.FontStyle.Italic : System.Drawing.FontStyle.Regular);
            // An empty family falls back to the generic sans-serif name, and a size of zero or
            // less falls back to 12 points.
            return new System.Drawing.Font(string.IsNullOrEmpty(FontFamily) ? System.Drawing.FontFamily.GenericSansSerif.Name : FontFamily, FontSize > 0 ? (float)FontSize : 12, style);
        }

        public void SetFont(System.Drawing.Font font)
        {
            FontFamily = font.FontFamily.Name;
            // SizeInPoints is stored, so a font whose size is given in another unit is converted
            // to points here.
            FontSize = font.SizeInPoints;
            FontWeight = font.Bold ? "Bold" : "Normal";
            FontStyle = font.Italic ? "Italic" : "Normal";
        }

        protected override object GetValue() => FormatValue();

        protected override void ParseValue(string value)
        {
            var parts = SplitValue(value, 6);
            FontFamily = parts[0];
            FontSize = ParseDouble(parts[1]);
            FontWeight = parts[2];
            FontStyle = parts[3];
            Foreground = parts[4];
            Background = parts[5];
        }

        /// <summary>
        /// With no family the whole value is the empty string, and the other five fields are not
        /// written.
        /// </summary>
        protected override string FormatValue() => string.IsNullOrEmpty(FontFamily) ? "" : string.Join(";", FontFamily, FontSize.ToString(CultureInfo.InvariantCulture), FontWeight, FontStyle, Foreground, Background);
    }
}
