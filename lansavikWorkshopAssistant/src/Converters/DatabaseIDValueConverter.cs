using System;
using System.Globalization;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Converters
{
    /// <summary>
    /// Shows the row with the bound ID by its display text. IDs that are null or match no row give
    /// null.
    /// </summary>
    public abstract class DatabaseIDValueConverter<T> : IValueConverter where T : class
    {
        protected abstract T GetByID(int intID);

        protected abstract string GetText(T tRow);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Enum IDs are taken by their number, so one lookup serves int, int? and enum values.
            T tRow = GetByID(System.Convert.ToInt32(value));

            if (tRow == null)
            {
                return null;
            }

            return GetText(tRow);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
