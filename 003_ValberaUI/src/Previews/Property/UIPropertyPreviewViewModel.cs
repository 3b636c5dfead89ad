/*
 * Holds the property list a preview pane shows, notifying bindings only when the whole collection
 * is replaced.
 */
using System.Collections.ObjectModel;

namespace Valbera.UI.Previews.Property
{
    public class UIPropertyPreviewViewModel:UIPreviewViewModel
    {
        private ObservableCollection<UIPropertyViewModel> _source;
        public ObservableCollection<UIPropertyViewModel> Source
        {
            get => _source;
            set
            {
                // ObservableCollection does not override Equals, so this compares instances; items
                // added or removed inside it are reported by the collection itself, not here.
                if (Equals(value, _source)) return;
                _source = value;
                OnPropertyChanged("Source");
            }
        }
        
    }
}
