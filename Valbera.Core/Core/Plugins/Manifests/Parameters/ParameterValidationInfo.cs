/*
 * Carries the text of one error found by a parameter's Validate.
 */
namespace Valbera.Core.Plugins.Manifests.Parameters
{
    public class ParameterValidationInfo
    {
        public string ErrorText { get; }

        public ParameterValidationInfo(string errorText)
        {
            ErrorText = errorText;
        }
    }
}
