/*
 * Shows a trailer ID as its Name, looked up by Trailer.GetByID; the base class gives null for null
 * or unmatched IDs.
 */
using lansavik.WorkshopAssistant.Database.Models;

namespace lansavik.WorkshopAssistant.Converters
{
    public class DatabaseTrailerIDValueConverter : DatabaseIDValueConverter<Trailer>
    {
        protected override Trailer GetByID(int intID)
        {
            return Trailer.GetByID(intID);
        }

        protected override string GetText(Trailer tRow)
        {
            return tRow.Name;
        }
    }
}
