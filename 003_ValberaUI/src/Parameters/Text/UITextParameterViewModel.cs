/*
 * A text value with display options: multiline and password switches, prefix and suffix text and
 * an integer MaxLength. MaxLength starts at 0, and nothing here shortens Value to fit it.
 */
namespace Valbera.UI.Parameters.Text
{
    public class UITextParameterViewModel : UIParameterViewModel
    {
        private string _value;
        public string Value { get => _value; set => Set(ref _value, value); }

        private bool _isMultiline;
        public bool IsMultiline { get => _isMultiline; set => Set(ref _isMultiline, value); }

        private bool _isPassword;
        public bool IsPassword { get => _isPassword; set => Set(ref _isPassword, value); }

        private string _prefix;
        public string Prefix { get => _prefix; set => Set(ref _prefix, value); }

        private string _suffix;
        public string Suffix { get => _suffix; set => Set(ref _suffix, value); }

        private int _maxLength;
        public int MaxLength { get => _maxLength; set => Set(ref _maxLength, value); }
    }
}
