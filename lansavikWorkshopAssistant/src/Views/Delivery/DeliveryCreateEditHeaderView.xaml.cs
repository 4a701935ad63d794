/*
 * Code-behind for a compiled XAML view based on BaseView, whose constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.Delivery
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryCreateEditHeaderView : BaseView
	{
		public DeliveryCreateEditHeaderView()
		{
			// Builds the elements declared in the XAML, so they exist once the constructor
			// returns.
			InitializeComponent ();
		}
	}
}
