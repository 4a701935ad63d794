/*
 * Code-behind for a Xamarin.Forms view whose XAML is compiled at build time; it only loads that
 * markup.
 */
using lansavik.WorkshopAssistant.ViewModels.JobAssistant;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.JobAssistant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CurrentJobListView : BaseView
    {
        public CurrentJobListView()
        {
            // Builds the controls declared in the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
