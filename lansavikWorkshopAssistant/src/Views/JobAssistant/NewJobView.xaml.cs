/*
 * Page code-behind deriving from BaseView; its constructor just loads the page's compiled XAML
 * layout.
 */
using lansavik.WorkshopAssistant.ViewModels.JobAssistant;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lansavik.WorkshopAssistant.Controls;

namespace lansavik.WorkshopAssistant.Views.JobAssistant
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewJobView : BaseView
	{
        public NewJobView ()
		{
            // Builds the controls declared in the paired XAML; named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
