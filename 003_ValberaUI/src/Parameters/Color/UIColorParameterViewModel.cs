/*
 * The colour value is kept as a string, with a separate tooltip string beside it.
 */
namespace Valbera.UI.Parameters.Color
{
    public class UIColorParameterViewModel : UIParameterViewModel
    {
        private string _value;
        public string Value { get => _value; set => Set(ref _value, value); }

        private string _toolTip;
        public string ToolTip { get => _toolTip; set => Set(ref _toolTip, value); }
    }
}
