using Valbera.Core.Plugins.Manifests.Parameters.Shared;

namespace Valbera.Core.Plugins.Manifests.Parameters.Select
{
    /// <summary>
    /// One item picked from a drop-down list.
    /// </summary>
    public class SelectParameter : ListParameter
    {
    }
}
