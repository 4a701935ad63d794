/*
 * Shows a shipping agent ID as its Name, looked up by ShippingAgent.GetByID; the base class gives
 * null for null or unmatched IDs.
 */
using lansavik.WorkshopAssistant.Database.Models;

namespace lansavik.WorkshopAssistant.Converters
{
    public class DatabaseShippingAgentIDValueConverter : DatabaseIDValueConverter<ShippingAgent>
    {
        protected override ShippingAgent GetByID(int intID)
        {
            return ShippingAgent.GetByID(intID);
        }

        protected override string GetText(ShippingAgent tRow)
        {
            return tRow.Name;
        }
    }
}
