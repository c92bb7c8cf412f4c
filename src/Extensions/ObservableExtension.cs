using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ralnelia.Extensions
{
    public static class ObservableExtension
    {
        /// <summary>
        /// Copies the items into a new collection that a list view can observe; null gives an
        /// empty collection.
        /// </summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source ?? Enumerable.Empty<T>());
        }
    }
}
