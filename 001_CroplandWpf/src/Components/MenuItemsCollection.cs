using System.Collections.ObjectModel;

namespace CroplandWpf.Components
{
    /// <summary>
    /// Items of a menu: vmMenuItem and vmMenuItemsContainer entries.
    /// </summary>
    public class MenuItemsCollection : ObservableCollection<object>
    {
        public bool AutoRegisterKeyBindings { get; set; }
    }
}
