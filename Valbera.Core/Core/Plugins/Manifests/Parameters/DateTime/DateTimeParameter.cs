namespace Valbera.Core.Plugins.Manifests.Parameters.DateTime
{
    /// <summary>
    /// A date and time; its string form is "yyyy-MM-ddTHH:mm:ss".
    /// </summary>
    public class DateTimeParameter : AbstractParameter
    {
        public System.DateTime? Value { get; set; }

        protected override object GetValue() => Value;

        protected override void ParseValue(string value) => Value = string.IsNullOrEmpty(value) ? (System.DateTime?)null : System.DateTime.Parse(value, Invariant);

        protected override string FormatValue() => Value?.ToString("s", Invariant);
    }
}
