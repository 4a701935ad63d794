/*
 * Shows an item location ID as its Name, looked up by ItemLocation.GetByID; the base class gives
 * null for null or unmatched IDs.
 */
using lansavik.WorkshopAssistant.Database.Models;

namespace lansavik.WorkshopAssistant.Converters
{
    public class DatabaseItemLocationIDValueConverter : DatabaseIDValueConverter<ItemLocation>
    {
        protected override ItemLocation GetByID(int intID)
        {
            return ItemLocation.GetByID(intID);
        }

        protected override string GetText(ItemLocation tRow)
        {
            return tRow.Name;
        }
    }
}
