/*
 * Formats a bound date in the binding's culture for display; values that are neither dates nor
 * null pass through unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Converters
{
    /// <summary>
    /// Formats a date with Format; a null date gives NullText.
    /// </summary>
    public class DateTimeFormatValueConverter : IValueConverter
    {
        public string Format { get; set; }
        public string NullText { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime dtValue)
            {
                // A null or empty Format falls back to DateTime's general date and time pattern
                // ("G").
                return dtValue.ToString(Format, culture);
            }

            if (value == null)
            {
                return NullText;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
