using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Collections.Specialized;
using lansavik.WorkshopAssistant.Database.Models;

namespace lansavik.WorkshopAssistant.Helpers
{
    /// <summary>
    /// Derived from ObservableCollection which provides change notifications for standard operations.
    /// Also adds the ability to specify a filter predicate. These will be taken into account both initially
    /// and whenever the items change in the source collection.
    /// </summary>
    /// <seealso cref="System.Collections.ObjectModel.ObservableCollection{Delivery}" />
    public class DeliveryListObservableCollection : ObservableCollection<Delivery>
    {
        /// <summary>
        /// The unfiltered source; this collection holds only the non-deleted rows that pass the
        /// filter, kept in CompareTo order.
        /// </summary>
        private ObservableCollection<Delivery> m_ocItemsSource;

        private Func<Delivery, bool> m_fFilter;

        /// <summary>
        /// Gets or sets the filter predicate.
        /// </summary>
        /// <value>
        /// The filter.
        /// </value>
        public Func<Delivery, bool> Filter
        {
            get => m_fFilter;
            
            // Setting the filter re-evaluates every source row at once, inserting newly passing
            // rows and removing failing ones.
            set
            {
                m_fFilter = value;

                ProcessFilter();
            }
        }

        /// <summary>
        /// Handlers are attached to each source row and to the source collection; nothing here
        /// detaches them, so the source keeps this view alive.
        /// </summary>
        public DeliveryListObservableCollection(ObservableCollection<Delivery> ocItemsSource)
        {
            m_ocItemsSource = ocItemsSource;

            // Populate local collection with filtered items
            AddItems(ocItemsSource);

            m_ocItemsSource.CollectionChanged += m_ocItemsSource_CollectionChanged;
        }

        /// <summary>
        /// Needed when a row changes in a way the filter depends on, since only Deleted and Name
        /// changes are tracked automatically.
        /// </summary>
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
                    // After a Reset the source is already empty, so the rows shown here are
                    // removed and unsubscribed.
                    RemoveItems(this.ToList());
                    break;

                default:
                    break;
            }
        }

        private void ProcessFilter()
        {
            foreach (Delivery row in m_ocItemsSource)
            {
                // Deleted rows are always excluded, whatever the filter says.
                bool bShouldBeInCollection = (row.Deleted == false) && (m_fFilter != null ? m_fFilter(row) : true);

                if ((bShouldBeInCollection) && (!this.Contains(row)))
                {
                    int intInsertIndex = FindInsertPosition(row);

                    InsertItem(intInsertIndex, row);
                }
                else if ((!bShouldBeInCollection) && (this.Contains(row)))
                {
                    this.Remove(row);
                }
            }
        }

        private void AddItems(IList lstItems)
        {
            foreach (Delivery row in lstItems)
            {
                AddDelivery(row);
            }
        }

        private void RemoveItems(IList lstItems)
        {
            foreach (Delivery row in lstItems)
            {
                RemoveDelivery(row);
            }
        }

        private void AddDelivery(Delivery dDelivery)
        {
            // Subscribe to it's change notifier
            dDelivery.PropertyChanged += Delivery_PropertyChanged; ;

            // If it's not flagged for deletion and either there's no filter or the filter tests out true then add it to the collection at the appropriate location
            if (!dDelivery.Deleted)
            {
                if ((m_fFilter == null) || (m_fFilter(dDelivery)))
                {
                    int intInsertIndex = FindInsertPosition(dDelivery);

                    InsertItem(intInsertIndex, dDelivery);
                }
            }
        }

        private void RemoveDelivery(Delivery dDelivery)
        {
            // Unsubscribe
            dDelivery.PropertyChanged -= Delivery_PropertyChanged; ;

            this.Remove(dDelivery);
        }

        /// <summary>
        /// Appending and prepending are checked first to skip the array copy; otherwise a binary
        /// search over a snapshot gives the slot, and a negative result is complemented to the
        /// insertion point.
        /// </summary>
        private int FindInsertPosition(Delivery dDelivery)
        {
            if (Count == 0) return 0;
            else if (this[Count - 1].CompareTo(dDelivery) <= 0) return Count;
            else if (this[0].CompareTo(dDelivery) >= 0) return 0;
            else
            {
                int intBinaryIndex = Array.BinarySearch(this.ToList().ToArray(), dDelivery);

                if (intBinaryIndex < 0) intBinaryIndex = ~intBinaryIndex;

                return intBinaryIndex;
            }
        }

        private void Delivery_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is Delivery drRow)
            {
                switch (e.PropertyName)
                {
                    case "Deleted":
                        if (drRow.Deleted)
                        {
                            if (this.Contains(drRow))
                                this.Remove(drRow);
                        }
                        else
                        {
                            if (!this.Contains(drRow))
                            {
                                int intInsertIndex = FindInsertPosition(drRow);

                                InsertItem(intInsertIndex, drRow);
                            }
                        }
                        break;

                    // A rename can move the row; the move assumes CompareTo depends on Name.
                    case "Name":
                        int intCurrentIndex;
                        int intNeededIndex;
                        
                        intCurrentIndex = IndexOf(drRow);
                        if (intCurrentIndex < 0) break;

                        // The row is taken out before its place is found, so the search never
                        // compares it with itself and the list it searches stays sorted.
                        RemoveItem(intCurrentIndex);
                        intNeededIndex = FindInsertPosition(drRow);
                        InsertItem(intNeededIndex, drRow);
                        break;

                    default:
                        break;
                }
            }
        }
    }
}
