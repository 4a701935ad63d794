/*
 * Formats a byte count held in an int as text in B, KB, MB and larger units. Values of other types
 * pass through unchanged, and ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Converters
{
    public class FileSizeValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed int is formatted; a long or a string is returned as it came in.
            if (value is int)
            {
                float len = (int)value;
                int order = 0;

                // Each pass divides by 1024 and moves up one unit, e.g. 1536 becomes 1.5 with
                // order 1, shown as "1.5 KB". Negative values skip the loop and stay in bytes.
                while (len >= 1024)
                {
                    len /= 1024;
                    order++;
                }

                switch (order)
                {
                    case 0:
                        // Bytes use no format pattern, so the count is printed as it stands, e.g.
                        // "512 B".
                        return string.Format("{0} B", len);

                    case 1:
                        // The pattern adds group separators and at most two decimals, using the
                        // current culture rather than the culture argument.
                        return string.Format("{0:#,##0.##} KB", len);

                    case 2:
                        return string.Format("{0:#,##0.##} MB", len);

                    case 3:
                        return string.Format("{0:#,##0.##} GB", len);

                    case 4:
                        return string.Format("{0:#,##0.##} TB", len);

                    case 5:
                        return string.Format("{0:#,##0.##} PB", len);

                    case 6:
                        return string.Format("{0:#,##0.##} EB", len);

                    default:
                        return "Too big";
                }
            }
            else
            {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
