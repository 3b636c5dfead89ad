/*
 * Preview model that carries two string lists shown as a from/to pair and a CategoryType icon, on
 * top of the base preview model. Each property notifies bindings only when its stored value
 * actually changes.
 */
using System.Collections.ObjectModel;
using CroplandWpf.MVVM;
using Valbera.Integration.Meta;

namespace Valbera.UI.Previews.FromToIcon
{
    public class UIFromToIconPreviewViewModel : UIPreviewViewModel
    {
        private ObservableCollection<string> _from;

        public ObservableCollection<string> From
        {
            get { return _from; }
            set
            {
                // ObservableCollection keeps reference equality, so a new instance with identical
                // items still notifies, while edits inside the same collection are reported by the
                // collection, not by From.
                if (Equals(value, _from)) return;
                _from = value;
                OnPropertyChanged("From");
            }
        }

        private ObservableCollection<string> _to;

        public ObservableCollection<string> To
        {
            get { return _to; }
            set
            {
                if (Equals(value, _to)) return;
                _to = value;
                OnPropertyChanged("To");
            }
        }

        private CategoryType _icon;

        public CategoryType Icon
        {
            get { return _icon; }
            set
            {
                if (Equals(value, _icon)) return;
                _icon = value;
                OnPropertyChanged("Icon");
            }
        }
    }
}
