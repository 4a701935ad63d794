/*
 * Code-behind for a XAML page derived from BaseView; its constructor only loads the compiled
 * markup.
 */
using lansavik.WorkshopAssistant.ViewModels.Delivery;
using lansavik.WorkshopAssistant.Views.Delivery;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Views.Delivery
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryListView : BaseView
    {
        public DeliveryListView()
        {
            // Builds the controls declared in the XAML; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
