/*
 * Adds no state or behaviour beyond UIParameterViewModel.
 */
namespace Valbera.UI.Parameters.NotImplemented
{
    public class UINotImplementedParameterViewModel : UIParameterViewModel
    {
    }
}
