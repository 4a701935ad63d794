using System;
using System.Globalization;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Converters
{
    /// <summary>
    /// Picks TrueValue or FalseValue from a bool; anything that is not true gives FalseValue.
    /// </summary>
    public class BooleanValueConverter<T> : IValueConverter
    {
        public T TrueValue { get; set; }
        public T FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool blnValue && blnValue) ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
