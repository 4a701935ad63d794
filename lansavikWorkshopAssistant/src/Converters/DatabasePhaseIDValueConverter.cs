/*
 * Shows a phase ID as its Name, looked up by Phase.GetByID; the base class gives null for null or
 * unmatched IDs.
 */
using lansavik.WorkshopAssistant.Database.Models;

namespace lansavik.WorkshopAssistant.Converters
{
    public class DatabasePhaseIDValueConverter : DatabaseIDValueConverter<Phase>
    {
        protected override Phase GetByID(int intID)
        {
            return Phase.GetByID(intID);
        }

        protected override string GetText(Phase tRow)
        {
            return tRow.Name;
        }
    }
}
