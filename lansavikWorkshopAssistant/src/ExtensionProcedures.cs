/*
 * Extension methods that copy items between plain sequences, lists and ObservableCollection,
 * optionally sorting on the way; each result is a new collection and the source is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace lansavik.WorkshopAssistant
{
    public static class ExtensionProcedures
    {
        #region List<T> to ObservableCollection<T>

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> ieSource)
        {
            ObservableCollection<T> octarget = new ObservableCollection<T>();

            foreach (T item in ieSource)
            {
                octarget.Add(item);
            }

            return octarget;
        }

        /// <summary>
        /// Copies into a List first because List.Sort works in place; the sort is not stable, so
        /// items that compare equal may change relative order.
        /// </summary>
        public static ObservableCollection<T> ToObservableCollectionSort<T>(this IEnumerable<T> ieSource, Comparison<T> comparison)
        {
            List<T> liSource = new List<T>(ieSource);
            ObservableCollection<T> octarget = new ObservableCollection<T>();

            liSource.Sort(comparison);

            foreach (T item in liSource)
            {
                octarget.Add(item);
            }

            return octarget;
        }

        #endregion

        #region ObservableCollection<T> to List<T>

        /// <summary>
        /// Enumerates in collection order, so the returned list keeps the same item order as the
        /// source.
        /// </summary>
        public static List<T> ToList<T>(this ObservableCollection<T> ocItems)
        {
            List<T> itarget = new List<T>();

            foreach (T item in ocItems)
            {
                itarget.Add(item);
            }

            return itarget;
        }

        #endregion
    }
}
