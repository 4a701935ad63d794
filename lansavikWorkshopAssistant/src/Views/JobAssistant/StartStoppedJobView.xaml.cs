/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time; its constructor only
 * loads that markup.
 */
using lansavik.WorkshopAssistant.ViewModels.JobAssistant;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace lansavik.WorkshopAssistant.Views.JobAssistant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartStoppedJobView : BaseView
    {
        public StartStoppedJobView()
        {
            // Builds the controls declared in the XAML, so named elements stay null until this
            // returns.
            InitializeComponent();

        }
    }
}
