/*
 * Empty common base of the image, media and property preview view models, giving them
 * ViewModelBase change notification.
 */
using CroplandWpf.MVVM;

namespace Valbera.UI.Previews
{
    public class UIPreviewViewModel : ViewModelBase
    {
    }
}
