/*
 * Shows a process ID as its Name, looked up by Process.GetByID; the base class gives null for null
 * or unmatched IDs.
 */
using lansavik.WorkshopAssistant.Database.Models;

namespace lansavik.WorkshopAssistant.Converters
{
    public class DatabaseProcessIDValueConverter : DatabaseIDValueConverter<Process>
    {
        protected override Process GetByID(int intID)
        {
            return Process.GetByID(intID);
        }

        protected override string GetText(Process tRow)
        {
            return tRow.Name;
        }
    }
}
