namespace lansavik.WorkshopAssistant.Converters
{
    /// <summary>
    /// Shows a length in the units it is stored in (see NumberFormatterValueConverter).
    /// </summary>
    public class LengthFormatterValueConverter : NumberFormatterValueConverter
    {
    }
}
