using System;
using System.Globalization;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Converters
{
    /// <summary>
    /// Multiplies a number by Multiplier, e.g. a width by 0.25 for a quarter of it.
    /// </summary>
    public class MultiplyValueConverter : IValueConverter
    {
        public double Multiplier { get; set; } = 1;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            return System.Convert.ToDouble(value, CultureInfo.InvariantCulture) * Multiplier;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
