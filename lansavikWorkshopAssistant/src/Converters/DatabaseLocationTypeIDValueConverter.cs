using lansavik.WorkshopAssistant.Models;
using SyveTro.Enums;

namespace lansavik.WorkshopAssistant.Converters
{
    /// <summary>
    /// Location types are a fixed list in code, not a table, but are shown the same way.
    /// </summary>
    public class DatabaseLocationTypeIDValueConverter : DatabaseIDValueConverter<LocationType>
    {
        protected override LocationType GetByID(int intID)
        {
            return LocationType.GetByID((LocationTypeEnum)intID);
        }

        protected override string GetText(LocationType tRow)
        {
            return tRow.Name;
        }
    }
}
