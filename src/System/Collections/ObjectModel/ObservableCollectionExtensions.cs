/*
 * Adds a sequence of items to an ObservableCollection.
 */
using System.Collections.Generic;

namespace System.Collections.ObjectModel
{
    public static class ObservableCollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            // Each Add raises its own change notification, so adding n items raises n events.
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
