/*
 * Picks a list item template from the app-wide column display mode setting rather than from the
 * item, so items rendered under one setting share a template.
 */
using lansavik.WorkshopAssistant.Converters;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Controls
{
    public class TimesheetDisplayModeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Mode0 { get; set; }
        public DataTemplate Mode1 { get; set; }
        public DataTemplate Mode2 { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Item and container are ignored; any mode outside the three listed cases falls back
            // to Mode0.
            switch (Settings.JobAssistant_ColumnDisplayMode)
            {
                case ColumnDisplayModeEnum.MEMBER: return Mode0;
                case ColumnDisplayModeEnum.ASSEMBLY: return Mode1;
                case ColumnDisplayModeEnum.PHASE: return Mode2;
             
                default: return Mode0;
            }
        }
    }
}
