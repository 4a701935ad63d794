/*
 * Builds the licensing page from its compiled XAML, titles it, and binds a new view model.
 */
using lansavik.WorkshopAssistant.ViewModels;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LicensingView : BaseView {

		public LicensingView() {
			InitializeComponent();

			this.ViewTitle = "Licensing";

			// Each page instance gets its own view model.
			this.BindingContext = new LicensingViewModel();
		}

	}
}
