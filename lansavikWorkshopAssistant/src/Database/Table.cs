/*
 * Holds a table's rows in memory as an observable collection and writes changes back. Added rows
 * are subscribed to, so their PropertyChanged is forwarded as RowPropertyChanged; removed rows are
 * queued. Save then deletes the queued rows, writes new or dirty ones and recurses into child
 * tables through Row.SaveChildren and Row.DeleteChildren.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace lansavik.WorkshopAssistant.Database
{
    public class Table<T> : System.Collections.ObjectModel.ObservableCollection<T>, ITableSave
        where T : Row, new()
    {
        public event EventHandler<RowPropertyChangedEventArgs<T>> RowPropertyChanged;
        public void LoadRecords()
        {
            T[] tRows = Database.Load<T>().ToArray();
            foreach (T row in tRows)
            {
                Add(row);
            }
        }

        /// <summary>
        /// Rows are copied first so OnLoaded may change the collection; AcceptChanges afterwards
        /// drops dirty marks that OnLoaded set.
        /// </summary>
        public void InformLoadComplete()
        {
            T[] tRows = this.ToArray();
            foreach (T row in tRows)
            {
                row.OnLoaded();
                row.AcceptChanges();
            }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.PropertyChanged += Item_PropertyChanged;
        }

        protected override void ClearItems()
        {
            foreach(T tItem in this)
            {
                tItem.PropertyChanged -= Item_PropertyChanged;
            }
            // Queued before base.ClearItems empties the list.
            m_lstDeleted.AddRange(this);
            base.ClearItems();
        }

        protected override void RemoveItem(int index)
        {
            this[index].PropertyChanged -= Item_PropertyChanged;
            m_lstDeleted.Add(this[index]);
            base.RemoveItem(index);
        }

        /// <summary>
        /// Replacing by index is refused, as it would bypass the subscribe and delete-queue steps
        /// in InsertItem and RemoveItem.
        /// </summary>
        protected override void SetItem(int index, T item)
        {
            throw new InvalidOperationException();
        }

        public void RemoveAll(IEnumerable<T> ieToRemove)
        {
            foreach (T tItem in ieToRemove)
            {
                Remove(tItem);
            }
        }

        /// <summary>
        /// Child tables saved during this call use SaveInternal directly, inside this same lock.
        /// </summary>
        public void Save()
        {
            lock (Database.SyncRoot)
            {
                SaveInternal();
            }
        }

        /// <summary>
        /// Queued rows never stored are just dropped; stored ones lose their children before
        /// themselves. Each remaining row's children are saved even when the row itself is
        /// unchanged.
        /// </summary>
        public void SaveInternal()
        {
            foreach (T itm in m_lstDeleted)
            {
                if (!itm.IsNew)
                {
                    itm.DeleteChildren(typeof(T));
                    Database.Delete(itm);
                }
            }
            m_lstDeleted.Clear();

            foreach (T itm in this)
            {
                if (itm.IsNew || itm.IsDirty)
                {
                    Database.Save(itm);
                    itm.AcceptChanges();
                }
                itm.SaveChildren(typeof(T));
            }
        }

        public void RemoveAllInternal()
        {
            Clear();
        }

        /// <summary>
        /// Rows removed since the last save; emptied by SaveInternal.
        /// </summary>
        List<T> m_lstDeleted = new List<T>();

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is T tRow)
            {
                RowPropertyChanged?.Invoke(this, new RowPropertyChangedEventArgs<T>(tRow,e.PropertyName));
            }
        }
    }
}
