/*
 * Contract for a preview controller: it exposes a view model and is driven by the file input, the
 * preview size and the current parameter model.
 */
using Valbera.Integration;
using Valbera.UI.Previews;
using System.Threading;
using System.Threading.Tasks;

namespace Valbera.Plugins.Manifests.Previews
{
    public interface IPreviewController
    {
        UIPreviewViewModel Model { get; }

        Task Initialize                (FileInput fileInput, double width, double height);
        Task UpdatePreviewAsync        (ParameterModel model, CancellationToken token);
        Task SetCurrentFileInputAsync  (FileInput fileInput);
        Task SetCurrentFileInputAsync  (FileInput fileInput, ParameterModel model);
        Task SetPreviewSizeAsync       (double width, double height);
    }
}
