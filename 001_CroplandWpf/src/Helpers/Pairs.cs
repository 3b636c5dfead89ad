/*
 * Keeps a list that pairs each data item with its FrameworkElement container and looks pairs up
 * from either side. Every lookup is a linear scan using reference equality (==), so value-equal
 * but distinct objects do not match. Add(object, FrameworkElement) skips a data item that already
 * has a non-null container.
 */
using System.Windows;
using System.Linq;
using System.Collections.Generic;

namespace CroplandWpf.Helpers
{
    public class ItemContainerPair
    {
        public FrameworkElement Container;
        public object DataItem;

        public ItemContainerPair(object dataItem, FrameworkElement container)
        {
            this.DataItem = dataItem;
            this.Container = container;
        }
    }

    public class ItemContainerPairCollection : List<ItemContainerPair>
    {
        /// <summary>
        /// Returns the whole ItemContainerPair, typed as object, or null; it does not return the
        /// data item.
        /// </summary>
        public object this[FrameworkElement container]
        {
            get
            {
                return this.FirstOrDefault((p) => p.Container == container);
            }
        }


        public bool Contains(object dataItem) => this.GetPair(dataItem) != null;

        public FrameworkElement GetContainerFor(object dataItem)
        {
            ItemContainerPair targetedPair = this.GetPair(dataItem);
            if (targetedPair == null)
            {
                return null;
            }

            return targetedPair.Container;
        }
        public ItemContainerPair GetPair(object dataItem)
        {
            return this.FirstOrDefault((p) => p.DataItem == dataItem);
        }
        public int IndexOf(object dataItem)
        {
            var pair = this.FirstOrDefault((p) => p.DataItem == dataItem);
            // Gives the position of the pair in the list, or -1 when the data item has no pair.
            return pair == null ? -1 : base.IndexOf(pair);
        }

        public void Add(object dataItem, FrameworkElement container)
        {
            // The duplicate check goes through the container, so an item stored with a null
            // container can be added again.
            if (this.GetContainerFor(dataItem) != null)
            {
                return;
            }

            this.Add(new ItemContainerPair(dataItem, container));
        }


        public void Remove(object dataItem)
        {
            ItemContainerPair pair = this.GetPair(dataItem);
            if (pair != null) base.Remove(pair);
        }
        public void Remove(FrameworkElement container)
        {
            if (this[container] == null) return;

            base.Remove(this[container] as ItemContainerPair);
        }

        public void RemoveFor(object dataItem)
        {
            ItemContainerPair pair = this.GetPair(dataItem);
            if (pair != null) base.Remove(pair);
        }

    }
}
