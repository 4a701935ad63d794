/*
 * Turns an Employee into an image by calling GetImage on one of three resource names set on the
 * converter. The names are checked in order: off shift, then on shift, then on break.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using lansavik.WorkshopAssistant.Extensions;

namespace lansavik.WorkshopAssistant.Converters
{
    public class EmployeeStateImageResourceValueConverter : IValueConverter
    {
        public string OffShiftResourceName { get; set; }
        public string OnShiftResourceName { get; set; }
        public string OnBreakResourceName { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Database.Models.Employee employee)
            {
                // Shift is tested first, so an employee who is off shift gets the off-shift image
                // even if IsOnBreak is true.
                if (!employee.IsOnShift)
                {
                    return OffShiftResourceName.GetImage();
                }

                if (!employee.IsOnBreak)
                {
                    return OnShiftResourceName.GetImage();
                }

                return OnBreakResourceName.GetImage();
            }

            // Anything that is not an Employee, including null, gives no image; ConvertBack below
            // also returns null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
