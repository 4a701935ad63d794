using System;
using System.Globalization;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Converters
{
    /// <summary>
    /// Turns a stored UTC time into local time; a string target gets it in the culture's general
    /// format.
    /// </summary>
    public class DateTimeFromUtcValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime dtValue)
            {
                // Times read back from the database carry no kind, so the kind is set before
                // converting.
                DateTime dtLocal = DateTime.SpecifyKind(dtValue, DateTimeKind.Utc).ToLocalTime();

                if (targetType == typeof(string))
                {
                    return dtLocal.ToString("g", culture);
                }

                return dtLocal;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
