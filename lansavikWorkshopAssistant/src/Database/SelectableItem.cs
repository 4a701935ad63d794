/*
 * Wraps a fixed item with a Selected flag for list selection, raising PropertyChanged only when
 * the flag actually changes.
 */
using System;
using System.ComponentModel;

namespace lansavik.WorkshopAssistant.Database
{
    public class SelectableItem<T> : INotifyPropertyChanged
    {
        private T m_tItem;
        public T Item
        {
            get { return m_tItem; }
        }
        private bool m_blnSelected;
        public bool Selected
        {
            get { return m_blnSelected; }
            set
            {
                if (!object.Equals(m_blnSelected, value))
                {
                    m_blnSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected)));
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The item cannot be replaced afterwards, and Selected starts false.
        /// </summary>
        public SelectableItem(T tItem)
        {
            m_tItem = tItem;
        }
    }
}
