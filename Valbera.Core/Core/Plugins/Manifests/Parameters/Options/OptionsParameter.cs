using Valbera.Core.Plugins.Manifests.Parameters.Shared;

namespace Valbera.Core.Plugins.Manifests.Parameters.Options
{
    /// <summary>
    /// One item picked from a set of option buttons.
    /// </summary>
    public class OptionsParameter : ListParameter
    {
    }
}
