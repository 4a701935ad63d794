/*
 * Keeps a sorted copy of a source collection that follows its add, remove and replace events, so a
 * list can show the source in CompareTo order without reordering the source. FindInsertPosition
 * places each item; source order and moves have no effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace lansavik.WorkshopAssistant.Helpers
{
    public class ObservableCollectionSorted<T> : ObservableCollection<T> where T : class, IComparable<T>
    {
        private ObservableCollection<T> m_ocItemsSource;


        public ObservableCollectionSorted(ObservableCollection<T> ocItemsSource)
        {
            this.m_ocItemsSource = ocItemsSource;
            AddItems(ocItemsSource);
            m_ocItemsSource.CollectionChanged += m_ocItemsSource_CollectionChanged;
        }

        private void m_ocItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddItems(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveItems(e.OldItems);
                    break;                    
                case NotifyCollectionChangedAction.Replace:
                    RemoveItems(e.OldItems);
                    AddItems(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A reset carries no item lists, so the copy is emptied rather than rebuilt
                    // from the source.
                    this.Clear();
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
            }
        }

        private void AddItems(IList lstItems)
        {
            foreach (T tItem in lstItems)
            {
               int intIndex = FindInsertPosition(tItem);
               this.InsertItem(intIndex, tItem);
            }
        }

        private void RemoveItems(IList lstItems)
        {
            foreach (T tItem in lstItems)
            {
               // Removes the first element equal to the item by default equality; if there is
               // none, nothing happens.
               this.Remove(tItem);
            }
        }
        
        private int FindInsertPosition(T tItem)
        {
            if (this.Count == 0)
            {
                return 0;
            }
            else if (this[this.Count - 1].CompareTo(tItem) <= 0)
            {
                return this.Count;
            }
            else if (this[0].CompareTo(tItem) >= 0)
            {
                return 0;
            }

            int intIndex = System.Array.BinarySearch<T>((this.ToList()).ToArray(), tItem);

            if (intIndex < 0)
            {
                intIndex = ~intIndex;
            }
            
            return intIndex;
        }        
    }
}
