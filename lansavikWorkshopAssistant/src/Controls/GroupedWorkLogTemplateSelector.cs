/*
 * Chooses a row template for a grouped work log list, giving GroupedWorkLogBody items the
 * timesheet row and every other item the header row.
 */
using lansavik.WorkshopAssistant.Database.Models;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Controls
{
    /// <summary>
    /// Provides the functionality for a workLog item display
    /// </summary>
    public class GroupedWorkLogTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HeaderRow { get; set; }
        public DataTemplate TimesheetRow { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // An is test is false for null, so a null item also gets HeaderRow.
            if (item is GroupedWorkLogBody)
            {
                return TimesheetRow;
            }
            else
            {
                return HeaderRow;
            }
        }
    }
}
