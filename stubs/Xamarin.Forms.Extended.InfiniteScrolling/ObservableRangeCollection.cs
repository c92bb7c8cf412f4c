// Stand-in for the Xamarin.Forms.Extended.InfiniteScrolling package: an observable collection that takes a page of items at once.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Xamarin.Forms.Extended
{
    /// <summary>An observable collection with <see cref="AddRange"/>.</summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>Appends <paramref name="items"/> and reports one reset.</summary>
        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
