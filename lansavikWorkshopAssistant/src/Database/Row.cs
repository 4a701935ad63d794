/*
 * Base for stored models: tracks whether a row is new or has unsaved edits, raises PropertyChanged
 * when SetValue changes a value, and lets Table<T> save or delete child tables found by
 * reflection.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using SQLite;

namespace lansavik.WorkshopAssistant.Database
{
    public class Row : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Cleared by AcceptChanges; Table&lt;T&gt;.SaveInternal inserts rows still new and does
        /// not delete them from the database.
        /// </summary>
        [Ignore, Browsable(false)]
        public bool IsNew { get; protected set; } = true;

        [Ignore, Browsable(false)]
        public bool IsDirty { get; protected set; }

        public void AcceptChanges()
        {
            IsNew = false;
            IsDirty = false;
        }

        protected void NotifyPropertyChanged(string strProperty)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strProperty));
        }

        public virtual void OnLoaded()
        {
        }

        /// <summary>
        /// Uses the unlocked SaveInternal, as this runs during a parent table's save.
        /// </summary>
        public virtual void SaveChildren(Type tMyType)
        {
            foreach (PropertyInfo tProp in tMyType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (typeof(ITableSave).IsAssignableFrom(tProp.PropertyType))
                {
                    ((ITableSave)tProp.GetValue(this)).SaveInternal();
                }
            }
        }

        /// <summary>
        /// Clearing a child table queues its rows for deletion; the save then removes them and, in
        /// turn, their own children.
        /// </summary>
        public void DeleteChildren(Type tMyType)
        {
            foreach (PropertyInfo tProp in tMyType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (typeof(ITableSave).IsAssignableFrom(tProp.PropertyType))
                {
                    ((ITableSave)tProp.GetValue(this)).RemoveAllInternal();
                    ((ITableSave)tProp.GetValue(this)).SaveInternal();
                }
            }
        }

        /// <summary>
        /// Returns true only when the value differs by object.Equals. IsDirty is OR-ed, so passing
        /// false never clears an earlier dirty mark.
        /// </summary>
        protected bool SetValue<T>(ref T tStore, T tNewVal, string strPropertyName, bool blnMarkDirty = true)
        {
            if (!object.Equals(tStore, tNewVal))
            {
                tStore = tNewVal;
                IsDirty |= blnMarkDirty;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
                return true;
            }
            return false;
        }
    }
}
