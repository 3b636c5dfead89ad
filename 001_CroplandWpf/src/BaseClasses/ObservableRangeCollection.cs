using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace CroplandWpf.BaseClasses
{
    /// <summary>
    /// AddRange and RemoveRange change the collection first and then raise a single Reset, since
    /// WPF's collection views reject range notifications.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items)
            {
                Items.Add(item);
            }
            RaiseReset();
        }

        /// <summary>
        /// The items are copied first, so a query over this collection may be passed.
        /// </summary>
        public void RemoveRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items.ToList())
            {
                Items.Remove(item);
            }
            RaiseReset();
        }

        /// <summary>
        /// Moves item to index, e.g. after a drag and drop within the list.
        /// </summary>
        public void MoveItem(T item, int index)
        {
            Move(IndexOf(item), index);
        }

        private void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
