/*
 * A base class whose PropertyChanged carries the calling member's name, plus a per-item AddRange
 * for plain ObservableCollections.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CroplandWpf.MVVM
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called without an argument from a setter, the compiler passes the setter's property
        /// name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Adds the items one by one, raising one Add notification per item.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            // Items is enumerated while adding, so it must not be a query over this same
            // collection, since modifying a collection during its own enumeration throws.
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
