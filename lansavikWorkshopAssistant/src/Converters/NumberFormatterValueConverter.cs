using System;
using System.Globalization;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Converters
{
    /// <summary>
    /// Shows a number in the units it is stored in, with thousands separators and at most two decimals;
    /// a missing value shows as blank.
    /// </summary>
    public abstract class NumberFormatterValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double dblValue)
            {
                return dblValue.ToString("#,##0.##", culture);
            }

            if (value == null)
            {
                return String.Empty;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
