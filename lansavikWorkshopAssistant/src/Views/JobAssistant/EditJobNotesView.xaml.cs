/*
 * Code-behind for a BaseView page whose XAML is compiled at build time and loaded on construction.
 */
using lansavik.WorkshopAssistant.ViewModels.JobAssistant;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.JobAssistant
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditJobNotesView : BaseView
    {
        public EditJobNotesView ()
        {
            // Builds the controls declared in the XAML; without this call the page stays empty.
            InitializeComponent ();
        }
    }
}
