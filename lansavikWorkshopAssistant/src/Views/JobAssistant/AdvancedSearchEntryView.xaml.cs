/*
 * Code-behind for a view whose XAML is compiled at build time; constructing it only loads that
 * markup.
 */
namespace lansavik.WorkshopAssistant.Views.JobAssistant
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvancedSearchEntryView : BaseView
    {
        public AdvancedSearchEntryView()
        {
            // Without this call, the controls declared in the XAML are never created.
            InitializeComponent();
        }
    }
}
