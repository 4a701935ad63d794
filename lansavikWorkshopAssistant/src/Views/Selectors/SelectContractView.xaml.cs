/*
 * Code-behind for a XAML view derived from BaseView, with its markup compiled at build time.
 */
using lansavik.WorkshopAssistant.ViewModels.Selectors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.Selectors
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectContractView : BaseView
	{
		#region Constructor

		public SelectContractView()
		{
			// Builds the elements declared in the XAML markup.
			InitializeComponent();
		}

		#endregion
	}
}
