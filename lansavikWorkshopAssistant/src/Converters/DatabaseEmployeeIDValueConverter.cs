/*
 * Shows an employee ID as its Name, looked up by Employee.GetByID; the base class gives null for
 * null or unmatched IDs.
 */
using lansavik.WorkshopAssistant.Database.Models;

namespace lansavik.WorkshopAssistant.Converters
{
    public class DatabaseEmployeeIDValueConverter : DatabaseIDValueConverter<Employee>
    {
        protected override Employee GetByID(int intID)
        {
            return Employee.GetByID(intID);
        }

        protected override string GetText(Employee tRow)
        {
            return tRow.Name;
        }
    }
}
