/*
 * Turns a column-label converter parameter into the header text for that column, choosing the text
 * by the current Settings.JobAssistant_ColumnDisplayMode. The bound value is ignored, so only the
 * parameter and the setting decide the result. ConvertBack throws, so the converter works one way
 * only.
 */
using System;

using Xamarin.Forms;


namespace lansavik.WorkshopAssistant.Converters
{
    public class ColumnNameConverter : IValueConverter
    {
        #region IValueConverter methods.

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string strRawLabel = parameter as string;

            if (strRawLabel != null)
            {
                switch (strRawLabel)
                {
                    case "Qty":
                        return strRawLabel;
                    case "Bundle":
                        // The header depends on the mode: MEMBER gives "Bundle", ASSEMBLY gives
                        // "Description", PHASE gives "Phase", and any other mode gives "???".
                        return (Settings.JobAssistant_ColumnDisplayMode == ColumnDisplayModeEnum.MEMBER ? "Bundle" : Settings.JobAssistant_ColumnDisplayMode == ColumnDisplayModeEnum.ASSEMBLY ? "Description" : Settings.JobAssistant_ColumnDisplayMode == ColumnDisplayModeEnum.PHASE ? "Phase" : "???");
                    case "Mark":
                        return strRawLabel;
                    case "Process":
                        // ASSEMBLY shows "Length" here, while MEMBER and PHASE both keep
                        // "Process".
                        return (Settings.JobAssistant_ColumnDisplayMode == ColumnDisplayModeEnum.MEMBER ? "Process" : Settings.JobAssistant_ColumnDisplayMode == ColumnDisplayModeEnum.ASSEMBLY ? "Length" : Settings.JobAssistant_ColumnDisplayMode == ColumnDisplayModeEnum.PHASE ? "Process" : "???");
                    case "Contract":
                        return strRawLabel;
                    default:
                        return "???";
                }
            }

            // A null or non-string parameter ends here.
            return "???";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
