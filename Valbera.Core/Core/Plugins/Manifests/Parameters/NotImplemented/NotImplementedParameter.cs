namespace Valbera.Core.Plugins.Manifests.Parameters.NotImplemented
{
    /// <summary>
    /// A kind this client does not know; its value is kept as text and written to the model.
    /// </summary>
    public class NotImplementedParameter : AbstractParameter
    {
        private string _value;

        protected override object GetValue() => _value;

        protected override void ParseValue(string value) => _value = value;
    }
}
