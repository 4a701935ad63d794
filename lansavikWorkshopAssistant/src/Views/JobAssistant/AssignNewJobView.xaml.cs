/*
 * Xamarin.Forms page derived from BaseView, its XAML compiled at build time, whose code only loads
 * that markup.
 */
using lansavik.WorkshopAssistant.Controls;
using lansavik.WorkshopAssistant.ViewModels.JobAssistant;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.JobAssistant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignNewJobView : BaseView
    {
        public AssignNewJobView()
        {
            // Builds the controls declared in the XAML; named elements stay null until this call
            // returns.
            InitializeComponent();
        }
    }
}
