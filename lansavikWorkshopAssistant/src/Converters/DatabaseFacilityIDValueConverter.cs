/*
 * Shows a facility ID as its Name, looked up by Facility.GetByID; the base class gives null for
 * null or unmatched IDs.
 */
using lansavik.WorkshopAssistant.Database.Models;

namespace lansavik.WorkshopAssistant.Converters
{
    public class DatabaseFacilityIDValueConverter : DatabaseIDValueConverter<Facility>
    {
        protected override Facility GetByID(int intID)
        {
            return Facility.GetByID(intID);
        }

        protected override string GetText(Facility tRow)
        {
            return tRow.Name;
        }
    }
}
