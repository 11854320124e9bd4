/*
 * Extension methods: ForEach runs an action on each item in order, and ToObservableCollection
 * copies a sequence into a new ObservableCollection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Beldevo.Year_2020_Rep.Unity
{
    /// <summary>
    /// 集合扩展方法
    /// </summary>
    public static class EnumerableExtension
    {
        /// <summary>
        /// Enumerates the source once, and an exception from the action ends the loop.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }
    }
}
