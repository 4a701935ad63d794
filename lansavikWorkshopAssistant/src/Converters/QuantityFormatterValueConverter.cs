namespace lansavik.WorkshopAssistant.Converters
{
    /// <summary>
    /// Shows a quantity in the units it is stored in (see NumberFormatterValueConverter).
    /// </summary>
    public class QuantityFormatterValueConverter : NumberFormatterValueConverter
    {
    }
}
