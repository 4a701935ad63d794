/*
 * Carries the row and property name when Table<T> forwards a row's PropertyChanged as
 * RowPropertyChanged.
 */
using System;

namespace lansavik.WorkshopAssistant.Database
{
    public class RowPropertyChangedEventArgs<T> : EventArgs where T : Row, new()
    {
        public T Row { get; }
        public string PropertyName { get; }
        public RowPropertyChangedEventArgs(T tRow, string strPropertyName)
        {
            Row = tRow;
            PropertyName = strPropertyName;
        }
    }
}
