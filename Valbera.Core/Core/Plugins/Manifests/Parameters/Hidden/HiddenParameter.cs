namespace Valbera.Core.Plugins.Manifests.Parameters.Hidden
{
    /// <summary>
    /// A value the user does not see; it is written to the model like any other.
    /// </summary>
    public class HiddenParameter : AbstractParameter
    {
        private string _value;

        protected override object GetValue() => _value;

        protected override void ParseValue(string value) => _value = value;
    }
}
