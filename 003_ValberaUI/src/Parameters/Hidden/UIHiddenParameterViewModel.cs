/*
 * Adds no members to the inherited UIParameterViewModel.
 */
namespace Valbera.UI.Parameters.Hidden
{
    public class UIHiddenParameterViewModel : UIParameterViewModel
    {
    }
}
