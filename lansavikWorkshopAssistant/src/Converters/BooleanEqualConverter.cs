using System;
using System.Globalization;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Converters
{
    /// <summary>
    /// True when the bound value equals TestValue; Invert turns the answer round.
    /// </summary>
    public class BooleanEqualConverter<T> : IValueConverter
    {
        public T TestValue { get; set; }
        public bool Invert { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, TestValue) ^ Invert;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
