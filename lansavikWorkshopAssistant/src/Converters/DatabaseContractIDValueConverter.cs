/*
 * Shows a contract ID as its Name, looked up by Contract.GetByID; the base class gives null for
 * null or unmatched IDs.
 */
using lansavik.WorkshopAssistant.Database.Models;

namespace lansavik.WorkshopAssistant.Converters
{
    public class DatabaseContractIDValueConverter : DatabaseIDValueConverter<Contract>
    {
        protected override Contract GetByID(int intID)
        {
            return Contract.GetByID(intID);
        }

        protected override string GetText(Contract tRow)
        {
            return tRow.Name;
        }
    }
}
