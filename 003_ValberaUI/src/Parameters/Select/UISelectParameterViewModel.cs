/*
 * Items and the selected entry are separate properties; list items compare by reference, so
 * SelectedItem matches only an entry that is the same object in Items.
 */
using System.Collections.ObjectModel;
using Valbera.UI.Parameters.Shared;

namespace Valbera.UI.Parameters.Select
{
    public class UISelectParameterViewModel : UIParameterViewModel
    {
        private ObservableCollection<UIListParameterItemViewModel> _items;
        public ObservableCollection<UIListParameterItemViewModel> Items { get => _items; set => Set(ref _items, value); }

        private UIListParameterItemViewModel _selectedItem;
        public UIListParameterItemViewModel SelectedItem { get => _selectedItem; set => Set(ref _selectedItem, value); }
    }
}
