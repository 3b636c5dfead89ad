/*
 * Contract between a parameter, its UI view model and listeners to its value changes.
 */
using Valbera.Core.Plugins.Manifests.Parameters;
using Valbera.UI.Parameters;

namespace Valbera.Plugins.Manifests.Parameters
{
    public interface IParameterController
    {
        UIParameterViewModel Model     { get; }
        IParameter           Parameter { get; }

        void SyncModel();

        event ValueChangedEventHandler ValueChanged;
    }
}
