namespace lansavik.WorkshopAssistant.Converters
{
    /// <summary>
    /// Shows a weight in the units it is stored in (see NumberFormatterValueConverter).
    /// </summary>
    public class WeightFormatterValueConverter : NumberFormatterValueConverter
    {
    }
}
