/*
 * Plain data classes for menu entries, a single item or a header over a MenuItemsCollection. They
 * raise no change notifications, so a bound menu only sees values set before binding.
 */
using System.Collections;
using System.Windows.Input;

namespace CroplandWpf.Components.InfoButton
{
    public class vmMenuItem
    {
        public string Header { get; set; }

        public ICommand Command { get; set; }

        /// <summary>
        /// Sub-items; null for a plain item.
        /// </summary>
        public IEnumerable Items { get; set; }
    }

    public class vmMenuItemsContainer
    {
        public string Header { get; set; }

        public MenuItemsCollection Items { get; set; }
    }
}
