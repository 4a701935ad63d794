/*
 * Code-behind for a compiled XAML view that only loads its markup when constructed.
 */
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.JobAssistant
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EmployeeListView : BaseView
	{
		public EmployeeListView()
		{
			InitializeComponent();
        }
    }
}
