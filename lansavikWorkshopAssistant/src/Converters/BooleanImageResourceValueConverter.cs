using System;
using System.Globalization;
using Xamarin.Forms;
using lansavik.WorkshopAssistant.Extensions;

namespace lansavik.WorkshopAssistant.Converters
{
    /// <summary>
    /// Picks one of two embedded images from a bool; anything that is not true gives the false
    /// image.
    /// </summary>
    public class BooleanImageResourceValueConverter : IValueConverter
    {
        public string TrueResourceName { get; set; }
        public string FalseResourceName { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool blnValue && blnValue)
            {
                return ImageResourceExtension.GetImage(TrueResourceName);
            }

            return ImageResourceExtension.GetImage(FalseResourceName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
