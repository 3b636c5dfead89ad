/*
 * A single checked state for a boolean parameter, set through the inherited Set.
 */
namespace Valbera.UI.Parameters.Check
{
    public class UICheckParameterViewModel : UIParameterViewModel
    {
        private bool _isChecked;
        public bool IsChecked { get => _isChecked; set => Set(ref _isChecked, value); }
    }
}
