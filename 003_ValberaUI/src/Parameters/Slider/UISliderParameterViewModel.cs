/*
 * A slider value with Min, Max and Step as doubles and a ToolTipFormat string; values are stored
 * as given, with no clamping to Min and Max.
 */
namespace Valbera.UI.Parameters.Slider
{
    public class UISliderParameterViewModel : UIParameterViewModel
    {
        private double _step;
        public double Step { get => _step; set => Set(ref _step, value); }

        private double _value;
        public double Value { get => _value; set => Set(ref _value, value); }

        private double _min;
        public double Min { get => _min; set => Set(ref _min, value); }

        private double _max;
        public double Max { get => _max; set => Set(ref _max, value); }

        private string _toolTipFormat;
        public string ToolTipFormat { get => _toolTipFormat; set => Set(ref _toolTipFormat, value); }
    }
}
