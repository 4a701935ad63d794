/*
 * Code-behind for a view based on BaseView, whose XAML markup is compiled at build time.
 */
using lansavik.WorkshopAssistant.ViewModels;
using lansavik.WorkshopAssistant.ViewModels.JobAssistant;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.JobAssistant;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ProcessListView : BaseView
{
	public ProcessListView()
	{
		// Creates the controls declared in the XAML markup, so named elements are null until this
		// runs.
		InitializeComponent();
	}
}
