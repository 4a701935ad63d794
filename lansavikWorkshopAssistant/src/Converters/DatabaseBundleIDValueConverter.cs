/*
 * Shows a bundle ID as its Name, looked up by Bundle.GetByID; the base class gives null for null
 * or unmatched IDs.
 */
using lansavik.WorkshopAssistant.Database.Models;

namespace lansavik.WorkshopAssistant.Converters
{
    public class DatabaseBundleIDValueConverter : DatabaseIDValueConverter<Bundle>
    {
        protected override Bundle GetByID(int intID)
        {
            return Bundle.GetByID(intID);
        }

        protected override string GetText(Bundle tRow)
        {
            return tRow.Name;
        }
    }
}
