/*
 * Code-behind for a Xamarin.Forms page derived from BaseView, whose XAML is compiled at build
 * time.
 */
using lansavik.WorkshopAssistant.ViewModels.JobAssistant;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.JobAssistant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignSelectProcessView : BaseView
    {
        public AssignSelectProcessView()
        {
            // Builds the XAML-declared layout; named elements are unavailable until this runs.
            InitializeComponent();
        }
    }
}
