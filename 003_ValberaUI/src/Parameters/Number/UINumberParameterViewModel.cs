/*
 * A numeric value with minimum, maximum, increment and prefix and suffix text. Setters store
 * exactly what they are given, so nothing here clamps Value to the range or rounds it to
 * Increment.
 */
namespace Valbera.UI.Parameters.Number
{
    public class UINumberParameterViewModel : UIParameterViewModel
    {
        private double _value;
        public double Value { get => _value; set => Set(ref _value, value); }

        private double _minimum;
        public double Minimum { get => _minimum; set => Set(ref _minimum, value); }

        private double _maximum;
        public double Maximum { get => _maximum; set => Set(ref _maximum, value); }

        private double _increment;
        public double Increment { get => _increment; set => Set(ref _increment, value); }

        private string _prefix;
        public string Prefix { get => _prefix; set => Set(ref _prefix, value); }

        private string _suffix;
        public string Suffix { get => _suffix; set => Set(ref _suffix, value); }
    }
}
