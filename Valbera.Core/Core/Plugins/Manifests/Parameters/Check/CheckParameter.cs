namespace Valbera.Core.Plugins.Manifests.Parameters.Check
{
    /// <summary>
    /// A check box; its value is "true" or "false".
    /// </summary>
    public class CheckParameter : AbstractParameter
    {
        public bool Value { get; set; }

        protected override object GetValue() => Value;

        protected override void ParseValue(string value) => Value = !string.IsNullOrEmpty(value) && bool.Parse(value);

        protected override string FormatValue() => Value ? "true" : "false";
    }
}
