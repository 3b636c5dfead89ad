/*
 * Holds one nullable date and time, so the value may be left unset.
 */
namespace Valbera.UI.Parameters.DateTime
{
    public class UIDateTimeParameterViewModel : UIParameterViewModel
    {
        private System.DateTime? _value;
        public System.DateTime? Value { get => _value; set => Set(ref _value, value); }
    }
}
