/*
 * Maps between elements inside an ItemsControl and their data items, returning null instead of
 * throwing when there is no match.
 */
using System.Windows;
using System.Windows.Controls;

namespace CroplandWpf.Utils
{
    public static class ItemUtils
    {
        /// <summary>
        /// The item whose container holds element, or null when element is not inside an item.
        /// </summary>
        public static object GetItemData(ItemsControl itemsControl, DependencyObject element)
        {
            if (element == null) return null;
            // Walks up from element to the nearest item container of this control; null when there
            // is none.
            var container = ItemsControl.ContainerFromElement(itemsControl, element);
            if (container == null) return null;
            var data = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            // ItemFromContainer yields UnsetValue for a container this generator does not know.
            return data == DependencyProperty.UnsetValue ? null : data;
        }

        public static int? GetItemIndex(ItemsControl itemsControl, object data)
        {
            if (data == null) return null;
            // IndexOf compares with Equals and finds the first match; a missing item gives -1,
            // returned as null.
            var index = itemsControl.Items.IndexOf(data);
            return index < 0 ? (int?)null : index;
        }
    }
}
