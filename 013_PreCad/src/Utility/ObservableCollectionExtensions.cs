/*
 * Adds each item of a sequence to an ObservableCollection one at a time, so a change notification
 * is raised for every item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PreCad.Utility
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// ObservableCollectionに複数のデータ追加
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> dst, IEnumerable<T> collection)
        {
            foreach (var item in collection)
            {
                dst.Add(item);
            }
        }
    }
}
