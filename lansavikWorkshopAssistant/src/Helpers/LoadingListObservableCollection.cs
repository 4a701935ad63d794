/*
 * Keeps a live, sorted and filtered view of a source collection of Loading items. Add, remove and
 * replace events from the source update the view. Every item added through AddLoading is
 * subscribed for property changes, so a Deleted change hides or shows it and a Name change moves
 * it to its sorted place. Setting Filter or calling ReapplyFilter rescans the whole source. Order
 * comes from Loading.CompareTo through FindInsertPosition.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using lansavik.WorkshopAssistant.Database.Models;

namespace lansavik.WorkshopAssistant.Helpers
{
    public class LoadingListObservableCollection : ObservableCollection<Loading>
    {
        private ObservableCollection<Loading> m_ocItemsSource;
        private Func<Loading, bool> m_fFilter;
        /// <summary>
        /// Assigning a filter rescans the source at once; null accepts every item that isn't
        /// Deleted.
        /// </summary>
        public Func<Loading, bool> Filter { get => m_fFilter; set { m_fFilter = value; ProcessFilter(); } }

        public LoadingListObservableCollection(ObservableCollection<Loading> ocItemsSource)
        {
            this.m_ocItemsSource = ocItemsSource;
            AddItems(ocItemsSource);
            m_ocItemsSource.CollectionChanged += m_ocItemsSource_CollectionChanged;
        }

        public void ReapplyFilter()
        {
            ProcessFilter();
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
                    // A reset carries no item lists, so the items currently shown are removed and
                    // unsubscribed; the source is not read again here.
                    RemoveItems(this.ToList());
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Source moves are ignored because display order comes from sorting, not from
                    // source position.
                    break;
            }
        }

        private void ProcessFilter()
        {
            foreach (Loading lLoading in m_ocItemsSource)
            {
                // Same test as AddLoading; the rescan inserts newly accepted items, removes newly
                // rejected ones and leaves the rest untouched.
                bool blnCheck = lLoading.Deleted == false && (this.m_fFilter == null || this.m_fFilter(lLoading));

                if (blnCheck && !this.Contains(lLoading))
                {
                    int intIndex = this.FindInsertPosition(lLoading);
                    this.InsertItem(intIndex, lLoading);
                }
                else if (!blnCheck && this.Contains(lLoading))
                {
                    this.Remove(lLoading);
                }
            }
        }

        private void AddItems(IList lstItems)
        {
            foreach (Loading lLoading in lstItems)
            {
                AddLoading(lLoading);
            }
        }

        private void RemoveItems(IList lstItems)
        {
            foreach (Loading lLoading in lstItems)
            {
                RemoveLoading(lLoading);
            }
        }

        private void AddLoading(Loading lLoading)
        {
            // The handler is attached even when the item is hidden, so a later Deleted change can
            // bring it into view.
            lLoading.PropertyChanged += Loading_PropertyChanged;

            if (!lLoading.Deleted && (this.m_fFilter == null || this.m_fFilter(lLoading)))
            {
                int intIndex = this.FindInsertPosition(lLoading);
                this.InsertItem(intIndex, lLoading);
            }
        }

        private void RemoveLoading(Loading lLoading)
        {
            lLoading.PropertyChanged -= Loading_PropertyChanged;
            this.Remove(lLoading);
        }

        private int FindInsertPosition(Loading lLoading)
        {
            if (this.Count == 0)
            {
                return 0;
            }
            else if (this[this.Count - 1].CompareTo(lLoading) <= 0)
            {
                return this.Count;
            }
            else if (this[0].CompareTo(lLoading) >= 0)
            {
                return 0;
            }

            // Binary search over a snapshot array; a negative result is the complement of the
            // first larger element's index. Example: names sorting A, C, E with D inserted give
            // ~2, so D goes to index 2, before E.
            int intIndex = System.Array.BinarySearch<Loading>((this.ToList()).ToArray(), lLoading);

            if (intIndex < 0)
            {
                intIndex = ~intIndex;
            }

            return intIndex;
        }

        private void Loading_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is Loading lLoading)
            {
                switch (e.PropertyName)
                {
                    case nameof(Loading.Deleted):
                        {
                            // The Contains checks mean that setting the flag to the value it
                            // already has changes nothing.
                            if (lLoading.Deleted)
                            {
                                if (this.Contains(lLoading))
                                {
                                    this.Remove(lLoading);
                                }
                            }
                            else if (this.Contains(lLoading) == false)
                            {
                                int intIndex = FindInsertPosition(lLoading);
                                this.InsertItem(intIndex, lLoading);
                            }
                        }
                        break;
                    case nameof(Loading.Name):
                        {
                            int intCurrentIndex = this.IndexOf(lLoading);

                            if (intCurrentIndex < 0)
                            {
                                break;
                            }

                            // The position is computed while the item is still in the list. Moving
                            // later, from index 1 to position 4: removing it shifts later items
                            // down, so it goes back in at 3. Moving earlier needs no adjustment,
                            // and equal positions mean no move.
                            int intNewIndex = FindInsertPosition(lLoading);

                            if (intCurrentIndex < intNewIndex)
                            {
                                this.RemoveItem(intCurrentIndex);
                                this.InsertItem(intNewIndex - 1, lLoading);
                            }
                            else if (intCurrentIndex > intNewIndex)
                            {
                                RemoveItem(intCurrentIndex);
                                this.InsertItem(intNewIndex, lLoading);
                            }
                        }
                        break;
                    default:
                        // Other property changes don't affect visibility or order.
                        return;
                }
            }
        }
    }
}
