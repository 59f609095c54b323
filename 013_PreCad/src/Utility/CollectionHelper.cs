/*
 * Extension methods for ObjectModel collections and read-only lists. They append items one at a
 * time, trim a collection to a maximum length, and find the first index either by value or by
 * predicate.
 */
using CadMath2D;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;

namespace PreCad.Utility
{
    public static class CollectionHelper
    {
        /// <summary>
        /// Iの末尾に要素を追加
        /// </summary>
        static public void AddRange<T>(this System.Collections.ObjectModel.Collection<T> dst, IEnumerable<T> collection)
        {
            // Each item goes through Add, so an ObservableCollection raises one change
            // notification per item.
            foreach (var item in collection)
            {
                dst.Add(item);
            }
        }
        /// <summary>
        /// リストの長さを調整する
        /// maxSizeが負なら何もしない
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="maxSize"></param>
        static public void ResizeList<T>(this System.Collections.ObjectModel.Collection<T> list, int maxSize)
        {
            if (maxSize < 0) return;
            if (list.Count > maxSize)
            {
                // Removes from the end backward, so the indexes still to be removed do not shift.
                // For example, Count 5 with maxSize 3 removes index 4, then index 3.
                for (int i = list.Count - 1; i >= maxSize; i--)
                {
                    list.RemoveAt(i);
                }
            }
        }
        public static int IndexOf<T>(this IReadOnlyList<T> self, T elementToFind)
        {
            int i = 0;
            foreach (T element in self)
            {
                // Static object.Equals treats two nulls as equal and otherwise calls the element's
                // Equals. The index of the first match is returned.
                if (Equals(element, elementToFind))
                    return i;
                i++;
            }
            return -1;
        }
        public static int IndexOf<T>(this IReadOnlyList<T> self, Predicate<T> predicate)
        {
            int i = 0;
            foreach (T element in self)
            {
                if (predicate(element)) return i;
                i++;
            }
            return -1;
        }
    }
}
