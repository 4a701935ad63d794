/*
 * Maps an Employee to one of three configured strings by the same order of checks as the image
 * converter. Off shift wins over on break, and a value that is not an Employee gives null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Converters
{
    public class EmployeeStateValueConverter : IValueConverter
    {
        public string OffShiftValue { get; set; }
        public string OnShiftValue { get; set; }
        public string OnBreakValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Database.Models.Employee employee)
            {
                if(!employee.IsOnShift)
                {
                    return OffShiftValue;
                }

                if(!employee.IsOnBreak)
                {
                    return OnShiftValue;
                }

                return OnBreakValue;
            }

            return null;
        }

        /// <summary>
        /// Returns null instead of throwing, so a two-way binding gets null back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
