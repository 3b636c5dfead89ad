/*
 * Builds the matching controller for a given parameter.
 */
using Valbera.Core.Plugins.Manifests.Parameters;

namespace Valbera.Plugins.Manifests.Parameters
{
    public interface IParameterControllerFactory
    {
        IParameterController Create(IParameter parameter);
    }
}
