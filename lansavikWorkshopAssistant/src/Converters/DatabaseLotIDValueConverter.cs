/*
 * Shows a lot ID as its Name, looked up by Lot.GetByID; the base class gives null for null or
 * unmatched IDs.
 */
using lansavik.WorkshopAssistant.Database.Models;

namespace lansavik.WorkshopAssistant.Converters
{
    public class DatabaseLotIDValueConverter : DatabaseIDValueConverter<Lot>
    {
        protected override Lot GetByID(int intID)
        {
            return Lot.GetByID(intID);
        }

        protected override string GetText(Lot tRow)
        {
            return tRow.Name;
        }
    }
}
