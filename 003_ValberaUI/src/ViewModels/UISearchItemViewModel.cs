/*
 * Search result text; ToString returns DisplayString, so text-based controls show it. Its
 * properties raise no notifications.
 */
using CroplandWpf.MVVM;

namespace Valbera.UI.ViewModels
{

    public class UISearchItemViewModel : ViewModelBase
    {
        public string DisplayString { get; set; }
        public string HighlightString { get; set; }
        public override string ToString()
        {
            return DisplayString;
        }
    }
}
