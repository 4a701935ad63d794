/*
 * Defines a loading record stored through SQLite, with its LoadingItem rows held in a
 * change-tracked table and a sorted view. The item table's collection and row events are re-raised
 * as changes to the quantity and weight totals. OnLoaded rebuilds the items from the database in
 * SortOrder order. Save writes the record and its children under the database lock after
 * renumbering SortOrder. The web-service methods map to and from the SyveTro.Models types, and
 * SyncItemsFromWebService reconciles the local items against the list the server returns.
 */
namespace lansavik.WorkshopAssistant.Database.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using SQLite;
    using SyveTro.Enums;
    using lansavik.WorkshopAssistant.Helpers;
    using System.Diagnostics;

    /// <summary>
    /// DebuggerDisplay shows the Name in the debugger. CompareTo orders loadings by their Guid
    /// value, not by creation time.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class Loading : Row, IComparable<Loading>
    {
        private Guid m_gID;
        private string m_strName;
        private int m_intEmployeeID;
        private int m_intTrailerID;
        private LoadingStatusEnum m_lseStatus;
        private DateTime m_dtCreatedUtc;
        private DateTime? m_dtUpdatedUtc;
        private long? m_lngRowVersion;
        private bool m_blnUploaded;
        private bool m_blnDeleted;
        private string m_strError;

        /// <summary>
        /// Replaced only through the LoadingItems setter, so its event handlers always belong to
        /// the current table.
        /// </summary>
        private Table<LoadingItem> m_tLoadingItems;

        [PrimaryKey, NotNull]
        public Guid ID { get { return m_gID; } set { SetValue<Guid>(ref m_gID, value, "ID", false); } }

        [NotNull]
        public string Name { get { return m_strName; } set { SetValue<string>(ref m_strName, value, "Name", true); } }

        public int EmployeeID { get { return m_intEmployeeID; } set { SetValue<int>(ref m_intEmployeeID, value, "EmployeeID", true); } }

        public int TrailerID { get { return m_intTrailerID; } set { SetValue<int>(ref m_intTrailerID, value, "TrailerID", true); } }

        public LoadingStatusEnum Status { get { return m_lseStatus; } set { SetValue<LoadingStatusEnum>(ref m_lseStatus, value, "Status", true); } }

        [NotNull]
        public DateTime CreatedUtc { get { return m_dtCreatedUtc; } set { SetValue<DateTime>(ref m_dtCreatedUtc, value, "CreatedUtc", true); } }

        public DateTime? UpdatedUtc { get { return m_dtUpdatedUtc; } set { SetValue<DateTime?>(ref m_dtUpdatedUtc, value, "UpdatedUtc", true); } }

        public long? RowVersion { get { return m_lngRowVersion; } set { SetValue<long?>(ref m_lngRowVersion, value, "RowVersion", true); } }

        [NotNull]
        public bool Uploaded { get { return m_blnUploaded; } set { SetValue<bool>(ref m_blnUploaded, value, "Uploaded", true); } }

        [NotNull]
        public bool Deleted { get { return m_blnDeleted; } set { SetValue<bool>(ref m_blnDeleted, value, "Deleted", true); } }

        public string Error { get { return m_strError; } set { SetValue<string>(ref m_strError, value, "Error", true); } }

        public Table<LoadingItem> LoadingItems
        {
            get
            {
                return m_tLoadingItems;
            }

            private set
            {
                // Unhooks the old table so it no longer raises total notifications for this
                // loading after being replaced.
                if (m_tLoadingItems != null)
                {
                    m_tLoadingItems.CollectionChanged -= LoadingItems_CollectionChanged;
                    m_tLoadingItems.RowPropertyChanged -= LoadingItems_RowPropertyChanged;
                }

                m_tLoadingItems = value;

                if (m_tLoadingItems != null)
                {
                    m_tLoadingItems.CollectionChanged += LoadingItems_CollectionChanged;
                    m_tLoadingItems.RowPropertyChanged += LoadingItems_RowPropertyChanged;
                }
            }
        }

        public ObservableCollectionSorted<LoadingItem> LoadingItemsView { get; private set; }

        [Ignore]
        public double LoadingItemsQuantityTotal { get { return (LoadingItems.Sum(li => li.Quantity ?? 0)); } }

        [Ignore]
        public double LoadingItemsWeightTotal { get { return (LoadingItems.Sum(li => li.Weight ?? 0)); } }

        /// <summary>
        /// Parameterless constructor used by FromWebService, which fills the fields afterwards.
        /// Both constructors create the item table before the sorted view wraps it.
        /// </summary>
        public Loading()
        {
            LoadingItems = new Table<LoadingItem>();
            LoadingItemsView = new ObservableCollectionSorted<LoadingItem>(LoadingItems);
        }

        /// <summary>
        /// Starts a new open loading with a fresh Guid and the current UTC time. The employee and
        /// trailer must not be null, because their IDs are read here.
        /// </summary>
        public Loading(string strName, Employee eEmployee, Trailer tTrailer)
        {
            m_gID = Guid.NewGuid();
            m_strName = strName;
            m_intEmployeeID = eEmployee.ID;
            m_intTrailerID = tTrailer.ID;
            m_lseStatus = LoadingStatusEnum.Open;
            m_dtCreatedUtc = DateTime.UtcNow;
            m_lngRowVersion = null;

            LoadingItems = new Table<LoadingItem>();
            LoadingItemsView = new ObservableCollectionSorted<LoadingItem>(LoadingItems);
        }

        /// <summary>
        /// Any add, remove or reset can change both sums, so both totals are re-announced.
        /// </summary>
        private void LoadingItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged("LoadingItemsQuantityTotal");
            NotifyPropertyChanged("LoadingItemsWeightTotal");
        }

        /// <summary>
        /// Row edits re-announce only the total for the property that changed. Other property names
        /// are ignored.
        /// </summary>
        private void LoadingItems_RowPropertyChanged(object sender, RowPropertyChangedEventArgs<LoadingItem> e)
        {
            if (e.PropertyName == "Quantity")
            {
                NotifyPropertyChanged("LoadingItemsQuantityTotal");
            }
            else if (e.PropertyName == "Weight")
            {
                NotifyPropertyChanged("LoadingItemsWeightTotal");
            }
        }

        /// <summary>
        /// Example: with sort orders 1, 2 and 5 this returns 6. With no items it returns 1.
        /// </summary>
        public int NextItemSortOrder()
        {
            if (LoadingItems.Count > 0)
            {
                return (LoadingItems.Max(liLoadingItem => liLoadingItem.SortOrder) + 1);
            }
            else
            {
                return (1);
            }
        }

        /// <summary>
        /// Builds a new table from the stored items belonging to this loading in SortOrder order.
        /// AcceptChanges is called on each item before it is added. Assigning through the setter
        /// moves the event handlers, and the view is rebuilt to wrap the new table.
        /// </summary>
        public override void OnLoaded()
        {
            Table<LoadingItem> tNewLoadingItems = new Table<LoadingItem>();

            IEnumerable<LoadingItem>
                ieLoadingItems = from liItem in Database.LoadingItems.Cast<LoadingItem>()
                                 where liItem.LoadingID == this.m_gID
                                 orderby liItem.SortOrder
                                 select liItem;

            foreach (LoadingItem liItem in ieLoadingItems)
            {
                liItem.AcceptChanges();
                tNewLoadingItems.Add(liItem);
            }

            LoadingItems = tNewLoadingItems;
            LoadingItemsView = new ObservableCollectionSorted<LoadingItem>(LoadingItems);
        }

        public void Save()
        {
            // Holding the database lock keeps the record save and the child saves together, with
            // no other locked database work in between.
            lock (Database.SyncRoot)
            {
                Database.Save<Loading>(this);
                SaveChildren(this.GetType());
            }

            // Called outside the lock, after both saves have completed.
            AcceptChanges();
        }

        /// <summary>
        /// Renumbers items 1..n in their current table order before the base class saves them,
        /// which closes gaps. Example: sort orders 2, 5 and 9 become 1, 2 and 3.
        /// </summary>
        public override void SaveChildren(Type tMyType)
        {
            int intSort = 0;

            foreach (LoadingItem liItem in this.LoadingItems)
            {
                liItem.SortOrder = ++intSort;
            }

            base.SaveChildren(tMyType);
        }

        public bool AllItemsUploaded()
        {
            return (LoadingItems.All(i => i.Uploaded));
        }

        /// <summary>
        /// Only these server-side fields are sent. Uploaded, Deleted and Error stay local.
        /// </summary>
        public SyveTro.Models.Loading ToWebService()
        {
            return (new SyveTro.Models.Loading
            {
                ID = this.m_gID,
                Name = this.m_strName,
                EmployeeID = m_intEmployeeID,
                TrailerID = m_intTrailerID,
                Status = m_lseStatus,
                CreatedUtc = m_dtCreatedUtc,
                UpdatedUtc = m_dtUpdatedUtc,
                RowVersion = m_lngRowVersion
            });
        }

        /// <summary>
        /// Assigns through the properties so change events fire. It then marks the record as
        /// present and uploaded.
        /// </summary>
        public void UpdateFromWebService(SyveTro.Models.Loading wlLoading)
        {
            Name = wlLoading.Name;
            EmployeeID = wlLoading.EmployeeID;
            TrailerID = wlLoading.TrailerID;
            Status = wlLoading.Status;
            CreatedUtc = wlLoading.CreatedUtc;
            UpdatedUtc = wlLoading.UpdatedUtc;
            RowVersion = wlLoading.RowVersion;
            Deleted = false;
            Uploaded = true;
        }

        /// <summary>
        /// Updates local items that the server also returns. Local items missing from the server
        /// are removed only when Resolved, and unresolved ones are kept. Server items not yet held
        /// locally are then added. A duplicate ID in lstSource makes Dictionary.Add throw
        /// ArgumentException before anything changes.
        /// </summary>
        public void SyncItemsFromWebService(List<SyveTro.Models.LoadingItem> lstSource)
        {
            Dictionary<Guid, LoadingItem> dicKnownItems = new Dictionary<Guid, LoadingItem>();
            Dictionary<Guid, SyveTro.Models.LoadingItem> dicFromServer = new Dictionary<Guid, SyveTro.Models.LoadingItem>();
            List<LoadingItem> lstToDelete = new List<LoadingItem>();

            foreach (var eItem in lstSource)
            {
                dicFromServer.Add(eItem.ID, eItem);
            }

            foreach (LoadingItem liItem in LoadingItems)
            {
                if (dicFromServer.ContainsKey(liItem.ID))
                {
                    liItem.UpdateFromWebService(dicFromServer[liItem.ID]);
                }
                else
                {
                    // Removals are collected and applied after this loop, not during the
                    // enumeration.
                    lstToDelete.Add(liItem);
                }
            }

            foreach (LoadingItem liItem in lstToDelete)
            {
                if (liItem.Resolved)
                {
                    LoadingItems.Remove(liItem);
                }
            }

            // Built after the removals, so any unresolved item that was kept still counts as
            // known, and no duplicate is added for it.
            foreach (LoadingItem liItem in LoadingItems)
            {
                dicKnownItems.Add(liItem.ID, liItem);
            }

            foreach (SyveTro.Models.LoadingItem liItem in lstSource)
            {
                if (!dicKnownItems.ContainsKey(liItem.ID))
                {
                    LoadingItems.Add(LoadingItem.FromWebService(m_gID, liItem));
                }
            }
        }

        /// <summary>
        /// Each item is saved on its own call, not inside Save's database lock.
        /// </summary>
        public void MarkChildrenUploaded()
        {
            foreach (LoadingItem liItem in LoadingItems)
            {
                liItem.Uploaded = true;
                liItem.Save();
            }
        }

        /// <summary>
        /// Sets fields directly, so no change events are raised. The item table starts empty until
        /// items are synced or loaded.
        /// </summary>
        public static Loading FromWebService(SyveTro.Models.Loading wlLoading)
        {
            return (new Loading
            {
                m_gID = wlLoading.ID,
                m_strName = wlLoading.Name,
                m_intEmployeeID = wlLoading.EmployeeID,
                m_intTrailerID = wlLoading.TrailerID,
                m_lseStatus = wlLoading.Status,
                m_dtCreatedUtc = wlLoading.CreatedUtc,
                m_dtUpdatedUtc = wlLoading.UpdatedUtc,
                m_lngRowVersion = wlLoading.RowVersion,
                m_blnDeleted = false,
                m_blnUploaded = true
            });
        }

        public int CompareTo(Loading other)
        {
            return (this.ID.CompareTo(other.ID));
        }
    } //End class Loading
}
